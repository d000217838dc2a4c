using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.DB;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Shows the product facts of the floor in use: name, pattern, type, article number, size,
    /// surface, package area, price and description, read from the catalog database.
    /// </summary>
    public class InfoBox : MonoBehaviour
    {
        [Tooltip("The Text on this object or its children if empty")]
        public Text infoText;

        private DBCalls tableCall;
        private Coroutine infoBoxUpdate;
        private MonoBehaviour updateRunner;

        private void Awake()
        {
            if (infoText == null)
                infoText = GetComponentInChildren<Text>(true);
        }

        /// <summary>
        /// Replaces the text with the facts of productId once the database answers. A later call
        /// cancels an earlier one that is still waiting.
        /// </summary>
        public void StartInfoBoxUpdate(int productId, string patternName)
        {
            if (tableCall == null)
                tableCall = FindObjectOfType<DBCalls>();

            StopRunningUpdate();
            // The query runs on the database object when the box itself is hidden, since a hidden
            // object cannot run coroutines.
            updateRunner = gameObject.activeInHierarchy ? (MonoBehaviour)this : tableCall;
            infoBoxUpdate = updateRunner.StartCoroutine(UpdateInfoBox(productId, patternName));
        }

        public void Clear()
        {
            StopRunningUpdate();
            if (infoText != null)
                infoText.text = string.Empty;
        }

        private IEnumerator UpdateInfoBox(int productId, string patternName)
        {
            int callId;
            // -1 means the database is not connected yet; the query is asked again each frame.
            while ((callId = tableCall.GetInfoBoxById(productId)) == -1)
                yield return null;
            while (!tableCall.DbCallCompleted(callId))
                yield return null;

            TableContainer table = tableCall.DbCallResult(callId);
            infoBoxUpdate = null;
            if (table == null || table.rowCount == 0)
            {
                Debug.Log("No info box data for product " + productId);
                infoText.text = string.Empty;
                yield break;
            }
            infoText.text = FormatInfo(table[0], patternName);
        }

        /// <summary>
        /// Columns as GetInfoBoxById selects them: name, description, price, package area, type name,
        /// manufacturer's article number, length, width, height, surface type.
        /// </summary>
        private static string FormatInfo(System.Collections.Generic.List<string> row, string patternName)
        {
            string info = row[0] + "\n\n";
            info += "Pattern:\t" + patternName + "\n";
            info += "Type:\t" + row[4] + "\n";
            info += "Article:\t" + row[5] + "\n";
            info += "Size:\t" + row[6] + " x " + row[7] + " x " + row[8] + "\n";
            info += "Surface:\t" + row[9] + "\n";
            info += "Package:\t" + row[3] + "m^2\n";
            info += "Price:\t" + row[2] + "€\n\n";
            info += row[1];
            return info;
        }

        private void StopRunningUpdate()
        {
            if (infoBoxUpdate != null && updateRunner != null)
                updateRunner.StopCoroutine(infoBoxUpdate);
            infoBoxUpdate = null;
        }
    }
}
