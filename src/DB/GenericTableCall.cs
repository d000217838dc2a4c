/*
 * Fetches table data from a database through PHP scripts on serverName. Each public coroutine
 * posts its parameters as a form, waits for the reply and stores it, parsed as a TableContainer,
 * under a caller-chosen call id. A caller takes a fresh id from NextTableCallId and starts one of
 * the coroutines with StartCoroutine. It can then watch upToDate[id] and callRunning[id] until the
 * request ends and read tableContent[id], which is null after a network error or a reply
 * containing the failure marker. The three dictionaries are created in Awake, so ids must not be
 * drawn before it runs. TableContainer splits the marker-delimited reply into rows and values, and
 * the static GetOverlap and GetDifference combine int id arrays, such as columns read with
 * ColumnToIntArray.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mono.Data.Sqlite;
using System;
using PS;
using de.garneno.EB.Universal.PSM;
using de.garneno.EB.Enums;

namespace DB
{
    //uses PHP to send and get Table datafrom the main database. Can currently only send and get the data as plain text.
    //Returns a Container var of the Type "TableContainer", which is a List of Lists that represent the table rows and columns respectively.
    public class GenericTableCall : MonoBehaviour
    {
        /// <summary>
        /// Parsed result per call id. A key appears only once a coroutine for that id has finished,
        /// and a null value marks a failed call, so check upToDate before reading and test for
        /// null.
        /// </summary>
        public Dictionary<int, TableContainer> tableContent { get; private set; }
        /// <summary>
        /// True once the coroutine for an id has stored its result, whether it succeeded or failed;
        /// it is set to false when the id is created and again when a coroutine starts with it.
        /// </summary>
        public Dictionary<int, bool> upToDate { get; private set; }
        /// <summary>
        /// True only between the start of a coroutine for an id and the point where its result is
        /// stored.
        /// </summary>
        public Dictionary<int, bool> callRunning { get; private set; }

        /// <summary>
        /// The query methods never read this field; LoadTableContent and LoadRowOfTable take a
        /// tableName parameter that hides it inside them.
        /// </summary>
        public string tableName;
        /// <summary>
        /// Last id handed out; it starts at 0 and is incremented before use, so the first id is 1.
        /// </summary>
        private int currentTableCallId = 0;
        /// <summary>
        /// Used both as the host in every request URL and as the servername form field sent to each
        /// script.
        /// </summary>
        public string serverName = "localhost";

        /// <summary>
        /// Reading this property has side effects: each read advances the counter and registers the
        /// new id with callRunning and upToDate set to false, so read it once per request and keep
        /// the value. Two reads give ids 1 and 2, and assignments are ignored by the empty setter.
        /// </summary>
        public int NextTableCallId
        {
            get
            {
                currentTableCallId++;
                callRunning[currentTableCallId] = false;
                upToDate[currentTableCallId] = false;
                return currentTableCallId;
            }
            private set { }
        }

        /// <summary>
        /// Creates the shared dictionaries; NextTableCallId and every coroutine index into them, so
        /// using either before Awake has run throws a NullReferenceException.
        /// </summary>
        private void Awake()
        {
            tableContent = new Dictionary<int, TableContainer>();
            upToDate = new Dictionary<int, bool>();
            callRunning = new Dictionary<int, bool>();
        }
        // Update is called once per frame
        void Update()
        {

        }

        #region standard queries
        //gets complete table by name
        //set the returned table to null of Connection Failed
        public IEnumerator LoadTableContent(string tableName, int tableCallId)
        {
            // Marking the call as running before the first yield lets a caller that checks right
            // after StartCoroutine see it as in progress. Any earlier tableContent entry for this
            // id stays in place until the reply is stored.
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;
            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("tableName", tableName);
            phpParameter.AddField("servername", serverName);

            // Passing a form makes WWW send a POST; yield return suspends this coroutine until the
            // download finishes or fails, after which error and text are filled in.
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetTableContent.php", phpParameter);
            yield return tableCall;

            // A network or HTTP error, or this marker text in the reply, is a failure; any other
            // reply gets parsed as a table.
            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                // Storing null, rather than leaving the key out, lets a caller that sees upToDate
                // true tell a failed call apart by its value.
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                Debug.Log("TableContent: " + tableCall.text);
                // The whole reply text goes to TableContainer, which splits it at its row and
                // value markers.
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            // Both flags change only after tableContent holds the result, so a caller that sees
            // upToDate true can read the entry at once. Every query below ends with these same
            // three steps.
            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //gets row by id from table by name
        public IEnumerator LoadRowOfTable(string tableName, int id, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;
            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("tableName", tableName);
            // Same bookkeeping as LoadTableContent; only this extra id field and the script
            // differ, and the reply is parsed the same way as a full table.
            phpParameter.AddField("id", id);
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetRowFromTable.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                // Same ending as LoadTableContent: tableContent is null on an error or the failure
                // marker, and otherwise holds the parsed reply.
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }
        #endregion

        #region special queries
        /// <summary>
        /// Posts a product id and a material id to one script and stores whatever table it returns
        /// under tableCallId, with the same flag handling as the standard queries.
        /// </summary>
        public IEnumerator GetMatchingPatterns(int productId, int materialId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("productId", productId);
            phpParameter.AddField("materialId", materialId);
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetMatchingPatterns.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all products using the same materials as a gieven pattern-id
        public IEnumerator GetMatchingProductsByPattern(int patternId, int materialId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            // Takes a pattern id where GetMatchingPatterns takes a product id; the material id
            // field is the same.
            phpParameter.AddField("patternId", patternId);
            phpParameter.AddField("materialId", materialId);
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetMatchingProductsByPattern.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all products with a ProductType matching any given Type
        public IEnumerator GetProductsOfType(string type, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            // A single type is sent under typeName, while GetProductsOfTypes uses the field
            // typesName and a different script.
            phpParameter.AddField("typeName", type);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetProductsByType.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        public IEnumerator GetProductsOfTypes(List<string> types, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            // Joins the types into one comma-separated field: ["A", "B"] builds "A,B," and the
            // trimming below leaves "A,B". A null list throws at the foreach before any request is
            // made.
            string typesStr = string.Empty;
            foreach (var type in types)
            {
                typesStr += type + ",";
            }
            // The length check keeps an empty list from reaching Substring with length -1, which
            // would throw; an empty list sends an empty string.
            if (typesStr.Length > 0)
            {
                typesStr = typesStr.Substring(0, typesStr.Length - 1);
            }

            Debug.Log(typesStr);

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            phpParameter.AddField("typesName", typesStr);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetProductsByTypes.php", phpParameter);
            yield return tableCall;

            Debug.Log(tableCall.text);

             if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all products contained in a given collection
        public IEnumerator GetProductsOfCollection(string collection, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("collection", collection);
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetProductsOfCollection.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        public IEnumerator GetProductsOfBrightness(TileBrightness brightness, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            // The enum is sent by its member name, as ToString returns it, not by its numeric
            // value.
            phpParameter.AddField("brightness", brightness.ToString());
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetProductsByBrightness.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get the number of different materials used by a pattern, based on the amount connected tiles. 
        public IEnumerator GetMaterialCountOfPattern(int patternId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            // The id is converted to text here; the int overload of AddField used in other queries
            // also sends decimal text, so the server receives the same form either way.
            phpParameter.AddField("patternId", patternId.ToString());
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetMaterialCountOfPattern.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all available Types
        public IEnumerator GetAllTypes(int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            // No filter is sent; only servername goes with the request.
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetAllTypes.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all available collections
        public IEnumerator GetAllCollections(int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetAllCollections.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all shaderparameter used by a given tile-id
        public IEnumerator GetAllShaderparameter(int tileId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("tileId", tileId.ToString());
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetShaderparameterByTile.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get jointsize of a given product
        public IEnumerator GetJointSizeByProductId(int productId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("productId", productId.ToString());
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetJointSizeByProductID.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get joints of a given product
        public IEnumerator GetJointByProductId(int productId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("productId", productId.ToString());
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetJointByProductId.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        //get all materials by a given product
        public IEnumerator GetColorPaletteByProductId(int productId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("productId", productId.ToString());
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetColorPaletteByProduct.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        public IEnumerator GetAllPatterns(int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetAllPatterns.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        public IEnumerator GetIdFromPatternName(string patternName, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("patternName", patternName);
            phpParameter.AddField("servername", serverName);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetIdFromPatternName.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }

        public IEnumerator GetInfoBoxById(int tileId, int tableCallId)
        {
            callRunning[tableCallId] = true;
            upToDate[tableCallId] = false;

            WWWForm phpParameter = new WWWForm();
            phpParameter.AddField("servername", serverName);
            phpParameter.AddField("tileId", tileId);
            WWW tableCall = new WWW("http://" + serverName + "/DB_PHP_Calls/GetInfoBoxFromTileId.php", phpParameter);
            yield return tableCall;

            if (tableCall.error != null || tableCall.text.Contains("Connection Failed. "))
            {
                tableContent[tableCallId] = null;
                Debug.LogWarning(tableCall.text);
            }
            else
            {
                tableContent[tableCallId] = new TableContainer(tableCall.text);
            }

            upToDate[tableCallId] = true;
            callRunning[tableCallId] = false;
        }
        #endregion

        #region public Methods
        //returns elements that are present in all arrays of int(ids)
        public static int[] GetOverlap(List<int[]> sets)
        {
            // Keeps each value of the longest non-null array that also occurs in every other
            // non-null array. For {1,2,3}, {2,3} and {3,4}, the first array is the reference, 1
            // and 2 are rejected and {3} is returned. A list with no sets, or only null ones,
            // gives an empty array, and a null list throws.
            List<int> overlap = new List<int>();

            //use longest array as reference
            int maxLength = 0;
            // On a tie the strict comparison below keeps the earliest longest array as the
            // reference.
            int longestSetIndex = 0;

            // Null sets are skipped, here and in the check below.
            for (int i = 0; i < sets.Count; i++)
            {
                if (sets[i] != null && sets[i].Length > maxLength)
                {
                    maxLength = sets[i].Length;
                    longestSetIndex = i;
                }
            }

            //check every element against all other sets
            for (int i = 0; i < maxLength; i++)
            {
                bool inAllSets = true;

                foreach (var set in sets)
                {
                    if (set == null) continue;
                    // Contains searches the copied list value by value, so the order inside each
                    // set does not affect the result.
                    List<int> setAsList = new List<int>(set);
                    if (!setAsList.Contains(sets[longestSetIndex][i]))
                    {
                        inAllSets = false;
                    }
                }

                if (inAllSets)
                {
                    // A value repeated in the reference array is added once per occurrence, so
                    // duplicates carry through: {5,5} and {5} give {5,5}.
                    overlap.Add(sets[longestSetIndex][i]);
                }

            }

            return overlap.ToArray();

        }

        //returns elements that are only present in a, but not b.
        public static int[] GetDifference(int[] a, int[] b)
        {
            // A null a yields null, not an empty array.
            if (a == null)
            {
                return null;
            }

            if (b == null)
            {
                // Returns the same array instance a, not a copy, so later changes to the result
                // also change a.
                return a;
            }

            // The copy keeps the order of a, and List.Remove drops only the first match per call:
            // a = {1,2,2,3} with b = {2} gives {1,2,3}, while b = {2,2} gives {1,3}. Values of b
            // missing from a are ignored.
            List<int> difference = new List<int>(a);

            foreach (var id in b)
            {
                difference.Remove(id);
            }

            return difference.ToArray();
        }

        #endregion
    }

    //class used to interpret and hold the text recieved from the DB
    //stores a List of List that represent the table rows and cols.
    public class TableContainer
    {
        /// <summary>
        /// One list of cell strings per row, in the order the reply lists them.
        /// </summary>
        private List<List<string>> content;
        /// <summary>
        /// Markers that split the reply text: rowSep ends each row and valueSep separates the
        /// values inside a row.
        /// </summary>
        private const string valueSep = "<ENDVALUE>";
        private const string rowSep = "<ENDROW>";

        public TableContainer(string contentStr)
        {
            content = new List<List<string>>();
            string[] rowSeperator = new string[] { rowSep };
            string[] valueSeperator = new string[] { valueSep };

            List<string> rows = new List<string>(contentStr.Split(rowSeperator, StringSplitOptions.None));
            // Splitting at each row marker leaves the text after the final marker as one extra
            // piece, which rowCount does not count. For example,
            // "1<ENDVALUE>a<ENDROW>2<ENDVALUE>b<ENDROW>" splits into "1<ENDVALUE>a",
            // "2<ENDVALUE>b" and "", giving rowCount 2.
            rowCount = rows.Count - 1;

            foreach (var row in rows)
            {
                content.Add(new List<string>(row.Split(valueSeperator, StringSplitOptions.None)));
            }

            if (rowCount > 0)
            {
                // The column count comes from the first row only; other rows are not checked
                // against it. In the example each row splits into two values, so colCount is 2.
                colCount = content[0].Count;
            }
            else
            {
                // An empty reply splits into a single empty piece, so rowCount and colCount are
                // both 0.
                colCount = 0;
            }

            // Drops that trailing piece so content holds exactly rowCount rows; text after the
            // last row marker is never kept as a row.
            content.RemoveAt(content.Count - 1);
        }

        public int rowCount { get; private set; }
        public int colCount { get; private set; }

        /// <summary>
        /// Returns the stored row list itself, so changes made through it change the container; an
        /// index outside 0 to rowCount-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public List<string> this[int r]
        {
            get
            {
                return content[r];
            }
        }

        /// <summary>
        /// Parses one column of every row as an int. Int32.Parse throws FormatException on
        /// non-numeric text and OverflowException outside the int range, and a colId past the end
        /// of a row throws.
        /// </summary>
        public int[] ColumnToIntArray(int colId)
        {
            int[] cArr = new int[rowCount];

            for (int i = 0; i < rowCount; i++)
            {
                cArr[i] = Int32.Parse(this[i][colId]);
            }
            return cArr;
        }

        /// <summary>
        /// Same walk as ColumnToIntArray, but it keeps the raw text, so it never fails on
        /// non-numeric cells.
        /// </summary>
        public string[] ColumnToStrArray(int colId)
        {
            string[] cArr = new string[rowCount];

            for (int i = 0; i < rowCount; i++)
            {
                cArr[i] = this[i][colId];
            }
            return cArr;
        }

        /// <summary>
        /// Parses a single cell with Int32.Parse, with the same exceptions as ColumnToIntArray.
        /// </summary>
        public int GetCell(int row, int col)
        {
            return Int32.Parse(this[row][col]);
        }

        /// <summary>
        /// Builds a tab-separated grid, one line per row, with a tab after every value including
        /// the last; colCount, taken from the first row, is used for every row.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;

            for (int r = 0; r < rowCount; r++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    result += content[r][col] + "\t";
                }
                result += "\n";
            }

            return result;


        }
    }
}
