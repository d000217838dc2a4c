/*
 * Fills a dropdown filter with the first column of the patterns query, logging each stage. Awake
 * hides the base method, so it calls it first, then starts a coroutine that retries GetAllPatterns
 * each frame while it returns -1, then polls each frame until the call completes and hands the
 * strings to SetOptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace de.garneno.EB.Universal.UI
{
    public class PatternDDFilter : DropDownFilter
    {
        
        protected IEnumerator InitialiseFilter()
        {
            Debug.Log("Init PatternFilter Co");
            int callId;
            while ((callId = tableCall.GetAllPatterns()) == -1)
            {
                yield return null;
            }
            while (!tableCall.DbCallCompleted(callId))
            {
                Debug.Log("Pattern wait..");
                yield return null;
            }
            Debug.Log("SetOptions");
            SetOptions(tableCall.DbCallResult(callId).ColumnToStrArray(0));
        }
        protected void Awake()
        {
            base.Awake();
            Debug.Log("Init PatternFilter");
            StartCoroutine(InitialiseFilter());
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
