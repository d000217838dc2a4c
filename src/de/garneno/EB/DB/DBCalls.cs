/*
 * Queues SQL text under increasing integer call ids and runs the queue from Update once a database
 * connection exists, so callers get an id at once and read the table later. Each public query
 * method returns -1 instead of queuing while not connected. Callers poll DbCallCompleted with
 * their id until it returns true, then call DbCallResult once, which hands the result over and
 * forgets it. A coroutine started in Awake opens the connection once the LoadDB component's file
 * exists, retrying each frame. Two static helpers intersect and subtract the integer arrays that
 * such queries yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace de.garneno.EB.DB
{
    public class DBCalls : MonoBehaviour
    {
        /// <summary>
        /// Supplies DbExists, dbName and UpdateDB to the connection coroutine; if unset in the
        /// inspector, Awake looks one up in the scene, and the coroutine dereferences it on its
        /// first step.
        /// </summary>
        public LoadDB dbLoader;
        DBConnection conn;

        /// <summary>
        /// Set only by the connection coroutine, and only once the connection state is neither
        /// Broken, Closed nor Connecting; it gates every query method and the queue run in Update.
        /// </summary>
        bool _connected;

        /// <summary>
        /// Next id to hand out, read only through the nextDbCallId property, which advances it, so
        /// ids start at 0 and one instance never hands out the same id twice.
        /// </summary>
        int _nextDbCallId;
        /// <summary>
        /// Pending SQL keyed by call id; entries leave in RunDBCallsInFrame as soon as they are
        /// picked, whether the query succeeds or throws.
        /// </summary>
        Dictionary<int, string> futureDbCalls;
        /// <summary>
        /// Finished results keyed by call id, kept until DbCallResult takes them.
        /// </summary>
        Dictionary<int, TableContainer> dbCallResults;

        public bool reuseSQLQuerrys = true;

        public bool Connected { get { return _connected; } }
        private void Awake()
        {
            // Both maps exist before the coroutine starts, so the queue methods and Update never
            // see them null.
            futureDbCalls = new Dictionary<int, string>();
            dbCallResults = new Dictionary<int, TableContainer>();
            if (dbLoader == null)
                dbLoader = FindObjectOfType<LoadDB>();
            // Connecting spans several frames, so _connected stays false until it finishes and
            // queries made before then return -1.
            StartCoroutine(CreateDatabaseConnection());
        }

        private void Update()
        {
            // Once the coroutine sets _connected it never clears it, so after connecting the queue
            // is drained every frame it holds entries.
            if (Connected && futureDbCalls.Count > 0)
            {
                // A minimum of 100 frames per second gives a budget of 1/100 = 0.01 s of query
                // time per frame.
                RunDBCallsInFrame(100.0f);
            }
        }

        private void OnDisable()
        {
            Debug.Log("Disconnect from DB");
            // conn is still null if the coroutine never created a connection, and the
            // null-conditional call then skips Disconnect.
            conn?.Disconnect();
        }

        /// <summary>
        /// Doubles each single quote so the value stays one SQL string literal, e.g. it's becomes
        /// it''s. Null stays null, and concatenated into a query adds nothing, so the query
        /// compares against ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps the name in backticks and doubles any backtick inside, e.g. a`b becomes `a``b`;
        /// null gives the empty identifier ``.
        /// </summary>
        private static string QuoteSqlIdentifier(string name)
        {
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

        /// <summary>
        /// returns -1 if not connected
        /// </summary>
        public int LoadTableContent(string tableName)
        {
            if (_connected)
            {
                // Reading the property consumes an id, so it is read only after the connection
                // check and refused calls use up no id.
                int newid = nextDbCallId;
                futureDbCalls[newid] = "SELECT * FROM " + QuoteSqlIdentifier(tableName);
                return newid;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the current counter and then advances it, e.g. 0, then 1, then 2.
        /// </summary>
        private int nextDbCallId
        {
            get
            {
                _nextDbCallId++;
                return _nextDbCallId-1;
            }
        }
        public int LoadRowOfTable(string tableName, int rowId)
        {
            if (_connected)
            {
                int newid = nextDbCallId;
                // rowId is an int, so it goes in as plain digits, e.g. 5 gives WHERE ID=5.
                futureDbCalls[newid] = "SELECT * FROM " + QuoteSqlIdentifier(tableName) + " WHERE ID=" + rowId;
                return newid;
            }
            else
            {
                return -1;
            }
        }
        public int GetMatchingPatterns(int productId, int materialId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Both ids are ints written straight into the text; the result has one Pattern_ID
                // column with one row per link row matching both.
                futureDbCalls[newid] = "SELECT `Pattern_ID` FROM _x_flooring_pattern WHERE `Flooring_ID`=" + productId + " AND `MaterialID`=" + materialId;
                return newid;
            }
            else
            {
                return -1;
            }
        }
        public int GetMatchingProductsByPattern(int patternId, int materialId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Reverse of GetMatchingPatterns: the flooring ids linked to the pattern for that
                // material.
                futureDbCalls[newid] = "SELECT `Flooring_ID` FROM _x_flooring_pattern WHERE `Pattern_ID`=" + patternId + " AND `MaterialID`=" + materialId;
                return newid;
            }
            else
            {
                return -1;
            }
        }
        public int GetProductsOfType(string type)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // The subquery yields the producttype id whose TypeName equals the escaped text,
                // and the outer query returns the flooring ids of that type.
                futureDbCalls[newid] = "SELECT `ID` FROM flooring WHERE `ProductType_ID`=(SELECT `ID` FROM `producttype` WHERE `TypeName`='" + EscapeSqlLiteral(type) + "')";
                return newid;
            }
            else
            {
                return -1;
            }
        }
        public int GetProductsOfTypes(List<string> types)
        {
            if (_connected)
            {
                // An empty list would leave no condition to trim, so that case takes the fixed
                // query below.
                if (types.Count > 0)
                {
                    string cmd = "SELECT `ID` FROM flooring WHERE `ProductType_ID` in (SELECT `ID` FROM `producttype` WHERE ";
                    foreach (string type in types)
                    {
                        // Each type adds a condition followed by " or ", e.g. ["A","B"] builds
                        // `TypeName`='A' or `TypeName`='B' or before the trim.
                        cmd += "`TypeName`='" + EscapeSqlLiteral(type) + "' or ";
                    }
                    // Cuts the trailing " or " (four characters) that the loop always leaves after
                    // its last condition, since the list is non-empty here.
                    cmd = cmd.Substring(0, cmd.Length - 4);
                    cmd += ")";
                    int newid = nextDbCallId;
                    futureDbCalls[newid] = cmd;
                    return newid;
                }
                else
                {
                    // Looks for a single type name, so the call still gets an id and a result,
                    // which has no rows as long as no type carries that name.
                    string cmd = "SELECT `ID` FROM flooring WHERE `ProductType_ID` in (SELECT `ID` FROM `producttype` WHERE `TypeName`='notypewilleverbenamedlikethis')";
                    int newid = nextDbCallId;
                    futureDbCalls[newid] = cmd;
                    return newid;
                }
            }
            else
            {
                return -1;
            }
        }
        public int GetProductsOfCollection(string collection)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Returns the flooring ids linked to the collection whose Name equals the escaped
                // text.
                futureDbCalls[newid] = "SELECT `Flooring_ID` FROM `_x_flooring_collection` WHERE `Collection_ID` LIKE (SELECT `ID` FROM `collection` WHERE Name='" + EscapeSqlLiteral(collection) + "')";
                return newid;
            }
            else
            {
                return -1;
            }
        }
        public int GetProductsOfBrightness(string brightness)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Returns the productinfo ids whose Brightness equals the escaped text.
                futureDbCalls[newid] = "SELECT `ID` FROM `productinfo` WHERE `Brightness`='" + EscapeSqlLiteral(brightness) + "'";
                return newid;
            }
            else
                return -1;
        }

        public int GetMaterialCountOfPattern(int patternId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // One row with the pattern's MaterialCount, or no row if no pattern has that id.
                futureDbCalls[newid] = "SELECT `MaterialCount` FROM `pattern` WHERE `ID`=" + patternId;
                return newid;
            }
            else
            {
                return -1;
            }
        }

        public int GetAllTypes()
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                futureDbCalls[newid] = "SELECT `TypeName` FROM producttype";
                return newid;
            }
            else
                return -1;
        }
        public int GetAllCollections()
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                futureDbCalls[newid] = "SELECT `Name` FROM collection";
                return newid;
            }
            else
                return -1;
        }

        public int GetAllShaderparameter(int tileId)
        {

            if (_connected)
            {
                /*
                 * ID(int ,0) - 0
                 * Bundle(string ,1)- 1
                 * BevelType(enum ,2)- 2
                 * NormalIntensity(float ,4)- 3
                 * PhaseIntensity(float ,3)- 4
                 * Gloss(float ,5)- 5
                 * Gloss_Map(float ,6)- 6
                 * MetallicFactor(float ,7)- 7
                 * TileCount(int ,8)- 8
                 * TileDimension.x(int ,9)- 9
                 * TileDimension.y(int ,10)- 10
                 * BevelDimension.x(int ,11)- 11
                 * BevelDimension.y(int ,12)- 12
                 * TextureSize.x(int ,13)- 13
                 * TextureSize.y(int ,14)- 14
                 * avgColorR(int ,15)- 15
                 * avgColorG(int ,16)- 16
                 * avgColorB(int ,17)- 17
                 */
                int newid = nextDbCallId;
                // Column order here is the parameter order of TileData.SetTileData taking strings,
                // which reads values by position: EdgeType feeds bevelType, Length and Width feed
                // length and width, bevelY and bevelX feed bevelCrosswise and bevelLengthwise,
                // textureLength and textureWidth feed the texture size. Reordering this select
                // list changes which field each value lands in.
                futureDbCalls[newid] =  "SELECT sp.ID, sp.Bundle, en.EdgeType, sp.PhaseIntensity, sp.NormalIntensity, " +
                    "sp.Gloss, sp.Gloss_Map, sp.MetallicFactor, sp.TextureCount, sp.Length, sp.Width, sp.bevelY, sp.bevelX,"+
                    " sp.textureLength, sp.textureWidth, sp.avgColorR, sp.avgColorG, sp.avgColorB" +
                    " FROM shaderparameter AS sp " +
                    "INNER JOIN edgenormal AS en " +
                    "ON sp.BevelNormal_ID = en.ID where sp.ID = " + tileId;
                return newid;
            }
            else
                return -1;
        }
        public int GetJointSizeByProductId(int productId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Walks from flooring to its producttype to that type's jointsize with nested
                // subqueries, returning all jointsize columns.
                futureDbCalls[newid] = "SELECT jointsize.* FROM jointsize " +
                    "WHERE jointsize.ID=(SELECT producttype.JointSize_ID FROM producttype " +
                    "WHERE producttype.ID=(SELECT flooring.ProductType_ID FROM flooring " +
                    "WHERE flooring.ID = " + productId + "))";
                return newid;
            }
            else
                return -1;
        }
        public int GetJointByProductId(int productId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Same chain as the joint size query, but through the _x_producttype_joint link
                // table to the joint row.
                futureDbCalls[newid] = "SELECT * FROM joint " +
                    "WHERE joint.ID = " +
                    "(SELECT _x_producttype_joint.Joint_ID FROM _x_producttype_joint " +
                    "WHERE _x_producttype_joint.ProductType_ID=" +
                    "(SELECT flooring.ProductType_ID FROM flooring " +
                    "WHERE flooring.ID = " + productId + "))";
                return newid;
            }
            else
                return -1;
        }

        public int GetColorPaletteByProductId(int productId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Four nested steps: product to its type, type to its joints, joints to their
                // colour palettes, palettes to their colours; one row of id, r, g, b per colour.
                futureDbCalls[newid] = "SELECT id, r, g, b FROM COLOR WHERE ID in ("+
                    "SELECT _x_colorpalette_color.Color_ID FROM _x_colorpalette_color WHERE _x_colorpalette_color.Colorpalette_ID IN ("+
                    "SELECT _x_joint_colorpalette.Colorpalette_ID FROM _x_joint_colorpalette WHERE _x_joint_colorpalette.Joint_ID IN (" +
                    "SELECT _x_producttype_joint.Joint_ID FROM _x_producttype_joint WHERE _x_producttype_joint.ProductType_ID = (" +
                    "SELECT flooring.ProductType_ID FROM flooring WHERE flooring.ID = " + productId + ")))" +
                    ")";
                return newid;
            }
            else
                return -1;
        }

        public int GetAllPatterns()
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                futureDbCalls[newid] = "SELECT `Name` FROM pattern";
                return newid;
            }
            else
                return -1;
        }

        public int GetIdFromPatternName(string patternName)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // Pattern id for the pattern whose name equals the escaped text.
                futureDbCalls[newid] = "SELECT `id` FROM pattern WHERE `name`='" + EscapeSqlLiteral(patternName) + "'";
                return newid;
            }
            else
                return -1;
        }

        public int GetInfoBoxById(int tileId)
        {

            if (_connected)
            {
                int newid = nextDbCallId;
                // productinfo, flooring and shaderparameter are joined on the same ID, so all
                // three rows must share the product id for a row to come back.
                futureDbCalls[newid] = "SELECT pi.Name, pi.Description, pi.Price, pi.PackageArea, " +
                    "pt.TypeName, pi.ManufacturProductID, sp.length, sp.width, sp.height, pi.SurfaceType " +
                    "FROM productinfo AS pi INNER JOIN flooring AS fl ON pi.ID = fl.ID " +
                    "INNER JOIN producttype AS pt ON fl.ProductType_ID = pt.ID " +
                    "INNER JOIN shaderparameter AS sp ON sp.ID=fl.ID " +
                    "WHERE pi.ID = " + tileId;
                return newid;
            }
            else
                return -1;
        }
        public int GetAllTexturesForProductId(int productId)
        {
            if (_connected)
            {/*
                 * Returns table: [((albedo)Texture albedo, (normalIntensity)Texture normals,(phaseIntensity)Bundle path bundle)]
                */
                int newid = nextDbCallId;
                // One row per joint of the product's type, each pairing the joint textures with
                // the bundle from the product's shaderparameter row.
                futureDbCalls[newid] = "SELECT j.Texture, j.NormalTexture, sp.Bundle FROM joint j "+
                    "INNER JOIN _x_producttype_joint xpj ON j.ID = xpj.Joint_ID " +
                    "INNER JOIN flooring fl ON fl.ProductType_ID = xpj.ProductType_ID " +
                    "INNER JOIN shaderparameter sp ON sp.ID = fl.ShaderParameter_ID " +
                    "WHERE fl.ID = " + productId;
                return newid;
            }
            else
                return -1;
        }
        public int GetAllPatternPreviewsForProductId(int productId)
        {
            if (_connected)
            {/*
                 * Returns table: [] Pattern preview filename
                */
                int newid = nextDbCallId;
                // One preview file name per pattern linked to the product.
                futureDbCalls[newid] = "SELECT p.PreviewAlbedo FROM pattern p INNER JOIN _x_flooring_pattern xfp " +
                    "ON p.ID=xfp.Pattern_ID WHERE xfp.Flooring_ID = " + productId;
                return newid;
            }
            else
                return -1;
        }
        public int GetProductPreviewForProductId(int productId)
        {
            if (_connected)
            {
                int newid = nextDbCallId;
                // The product's info row is found through flooring's ProductInfo_ID.
                futureDbCalls[newid] = "SELECT pi.PreviewAlbedo FROM productinfo pi WHERE " +
                    "pi.ID = (SELECT f.ProductInfo_ID FROM flooring f WHERE f.ID = " + productId + ")";
                return newid;
            }
            else
                return -1;
        }

        /// <summary>
        /// Queues a query for the product infos of multiple IDs.
        /// </summary>
        public int GetProductInfosOf(List<int> productIds)
        {
            // Builds a parenthesised id list, e.g. [3, 7] gives (3,7); the EndsWith check trims
            // the last comma, and an empty list stays ().
            string productIdsStr = "(";
            foreach (int productId in productIds)
            {
                productIdsStr += productId + ",";
            }
            if (productIdsStr.EndsWith(","))
                productIdsStr = productIdsStr.Substring(0, productIdsStr.Length - 1);
            productIdsStr += ")";

            // The list is built before this check, so a null list throws even while disconnected.
            if (_connected)
            {
                int newid = nextDbCallId;
                futureDbCalls[newid] = "SELECT * FROM productinfo WHERE ID IN " + productIdsStr;
                return newid;
            }
            else
                return -1;
        }
        public int GetAllPatternForProductIds(List<int> productIds)
        {
            string productIdsStr = "(";
            foreach (int productId in productIds)
            {
                productIdsStr += productId + ",";
            }
            if (productIdsStr.EndsWith(","))
                productIdsStr = productIdsStr.Substring(0, productIdsStr.Length - 1);
            productIdsStr += ")";

            if (_connected)
            {
                int newid = nextDbCallId;
                // One row per link between a listed product and a pattern, so a pattern shared by
                // several listed products appears once per product.
                futureDbCalls[newid] = "SELECT p.ID, p.Name, p.ShaderName, p.MaterialCount, p.PreviewAlbedo FROM pattern p " +
                    "INNER JOIN _x_flooring_pattern xfp ON p.ID = xfp.Pattern_ID INNER JOIN flooring f ON f.ID = xfp.Flooring_ID " +
                    "WHERE f.ID IN "+productIdsStr;
                return newid;
            }
            else
                return -1;
        }
        
        public int GetAllProductIds()
        {
            if (_connected)
            {
                int newid = nextDbCallId;
                futureDbCalls[newid] = "SELECT ID FROM flooring";
                return newid;
            }
            else
                return -1;
        }

        /// <summary>
        /// Throws for ids that are neither pending nor stored. This includes -1, ids whose
        /// result was already taken and ids whose query threw.
        /// </summary>
        public bool DbCallCompleted(int callId)
        {
            // Stored results are checked first, so a finished call reports true even though it has
            // left the pending map.
            if (dbCallResults.ContainsKey(callId))
            {
                return true;
            }
            if (futureDbCalls.ContainsKey(callId))
            {
                return false;
            }
            throw new Exception("callId: " + callId + " unknown!");
        }

        public TableContainer DbCallResult(int callId)
        {
            // The indexer throws KeyNotFoundException for an id with no stored result, including
            // one still pending; removing the entry hands each result out once. With reuse on, two
            // calls with the same SQL text can return the same TableContainer instance.
            TableContainer result = dbCallResults[callId];
            dbCallResults.Remove(callId);
            return result;
        }

        private IEnumerator CreateDatabaseConnection()
        {
            // Checks once per frame until the loader reports the file exists; no connection
            // attempt is made before that.
            while (!dbLoader.DbExists)
            {
                Debug.Log("wait for Database file");
                yield return null;
            }
            _connected = false;
            while (!_connected)
            {
                Debug.Log("Try to connect to DB");
                try
                {
                    // A connection still in Connecting is left alone; in every other case a new
                    // DBConnection replaces conn.
                    if (conn == null)
                    {
                        ConnectToDatabase();
                    }
                    else if (conn.State != System.Data.ConnectionState.Connecting)
                    {
                        ConnectToDatabase();
                    }
                    // Open, Executing and Fetching count as connected; a connection stuck in
                    // Connecting keeps the loop going without a new attempt.
                    _connected = conn != null && conn.State != System.Data.ConnectionState.Broken && conn.State != System.Data.ConnectionState.Closed && conn.State != System.Data.ConnectionState.Connecting;
                }
                catch (Exception e)
                {
                    // An exception while opening starts an update of the database file through the
                    // loader, and the next frame tries again; the loop has no attempt limit.
                    Debug.Log("Connection to Database failed: '" + e.Message + "\n" + e.StackTrace + "'\n\n Updating database from web and retry...");
                    dbLoader.UpdateDB();
                }
                yield return null;
            }
            Debug.Log("Connected!");
        }

        private void ConnectToDatabase()
        {
            Debug.Log("Try to connect ot Database file");
            // The file is looked up under Unity's persistentDataPath with the loader's dbName;
            // reuse is passed as true, so identical SQL text is answered from the connection's
            // cache.
            conn = new DBConnection(System.IO.Path.Combine(Application.persistentDataPath, dbLoader.dbName),true);
        }

        private void RunDBCallsInFrame(float minFPS)
        {
            float startTime = Time.realtimeSinceStartup;
            float timePerDBCall = 0;
            int dbCallCount = 0;
            float determinedDBCallTime = 0;
            List<int> removableCallIds = new List<int>();
            try
            {
                foreach (KeyValuePair<int, string> dbCall in futureDbCalls)
                {
                    // Runs the next query only while elapsed time plus the average time per query
                    // so far stays under 1/minFPS; the first always runs since both start at 0.
                    // With a 0.01 s budget, two queries taking 0.006 s give 0.006 + 0.003 = 0.009,
                    // so a third runs; at 0.008 s the estimate is 0.012 and the loop stops. Calls
                    // are picked in the dictionary's enumeration order.
                    if (determinedDBCallTime + timePerDBCall < 1 / minFPS)
                    {
                        // Marked before it runs, so a query that throws leaves the queue too.
                        removableCallIds.Add(dbCall.Key);
                        // With reuse on, a repeated SQL text returns the cached TableContainer
                        // instead of running again; an exception here ends the loop and leaves
                        // Update.
                        dbCallResults[dbCall.Key] = conn.ExecuteSQLCommand(dbCall.Value);
                        dbCallCount++;
                        determinedDBCallTime = Time.realtimeSinceStartup - startTime;
                        timePerDBCall = determinedDBCallTime / dbCallCount;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Removal waits until the loop ends because a Dictionary cannot change while being
                // enumerated; being in finally, it also clears picked ids when a query throws.
                foreach (int removableCallId in removableCallIds)
                {
                    futureDbCalls.Remove(removableCallId);
                }
            }
        }

        /// <summary>
        /// Returns the overlapping set of int arrays.
        /// </summary>
        /// <param name="sets"></param>
        /// <returns></returns>
        public static int[] GetOverlap(List<int[]> sets)
        {
            List<int> overlap = new List<int>();
            int longestSetSize = 0;
            int longestSetIndex = 0;
            // Finds the longest non-null set; on ties the first stays, since only a strictly
            // longer set replaces it.
            for (int i = 0; i < sets.Count; i++)
            {
                if (sets[i] != null && sets[i].Length > longestSetSize)
                {
                    longestSetSize = sets[i].Length;
                    longestSetIndex = i;
                }
            }
            // Each element of the longest set is a candidate, kept if every non-null set contains
            // it. For {1,2,3}, {2,3}, {3,4}: 1 is missing from the second, 2 from the third, so
            // the result is {3}. Duplicates in the longest set are kept as often as they occur; no
            // sets, only null sets or an empty set among them give an empty result.
            for (int i = 0; i < longestSetSize; i++)
            {
                bool foundInAll = true;
                foreach (int[] set in sets)
                {
                    // Null sets are skipped, as in the length scan above.
                    if (set == null) continue;
                    // A List copy of each set is made for every candidate, so the work grows with
                    // candidates times total set size.
                    List<int> tempAsList = new List<int>(set);
                    if (!tempAsList.Contains(sets[longestSetIndex][i]))
                    {
                        foundInAll = false;
                    }
                }
                if (foundInAll)
                {
                    overlap.Add(sets[longestSetIndex][i]);
                }
            }
            return overlap.ToArray();
        }

        /// <summary>
        /// Returns the difference of superSet - removableSet
        /// </summary>
        /// <param name="superSet">The super set</param>
        /// <param name="removableSet"></param>
        /// <returns></returns>
        public static int[] GetDifference(int[] superSet, int[] removableSet)
        {
            // A null superset gives null; a null removable set returns the superset array itself,
            // not a copy.
            if (superSet == null)
                return null;
            if (removableSet == null)
                return superSet;

            List<int> tempList = new List<int>(superSet);

            // List.Remove drops only the first match, so each removable entry cancels one
            // occurrence: {1,2,2,3} minus {2} gives {1,2,3}. Values absent from the superset are
            // ignored, and the order is kept.
            foreach (int dif in removableSet)
            {
                tempList.Remove(dif);
            }
            return tempList.ToArray();
        }


    }
}
