/*
 * Fills a dropdown filter with the first column of the types query. Awake hides the base method,
 * so it calls it first and starts a coroutine that retries GetAllTypes each frame while it returns
 * -1, then waits each frame for completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace de.garneno.EB.Universal.UI
{
    public class TypeDDFilter : DropDownFilter
    {
        // Use this for initialization

        protected void Awake()
        {
            base.Awake();
            StartCoroutine(InitialiseFilter());
        }

        protected IEnumerator InitialiseFilter()
        {
            Debug.Log("Init TypeFilter");
            int callId;
            while ((callId = tableCall.GetAllTypes()) == -1)
            {
                yield return null;
            }
            while (!tableCall.DbCallCompleted(callId))
            {
                yield return null;
            }
            SetOptions(tableCall.DbCallResult(callId).ColumnToStrArray(0));
        }
    }
}
