/*
 * Fills a dropdown filter with the first column of the collections query. Awake hides the base
 * method, so it calls it first, then starts a coroutine that retries GetAllCollections each frame
 * while it returns -1 and polls each frame until that call completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace de.garneno.EB.Universal.UI
{
    public class CollectionDDFilter : DropDownFilter
    {
        // Use this for initialization

        protected void Awake()
        {
            base.Awake();
            StartCoroutine(InitialiseFilter());
        }

        protected IEnumerator InitialiseFilter()
        {
            int callId;
            while ((callId = tableCall.GetAllCollections()) == -1)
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
