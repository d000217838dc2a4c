using System.Collections.Generic;

namespace de.garneno.EB.DB
{
    /// <summary>
    /// Parses a query result where rows end with "&lt;ENDROW&gt;" and values are separated by
    /// "&lt;ENDVALUE&gt;".
    /// </summary>
    public class TableContainer
    {
        const string valueSep = "<ENDVALUE>";

        const string rowSep = "<ENDROW>";

        List<List<string>> content;

        public TableContainer(string contentStr)
        {
            content = new List<List<string>>();
            string[] rowSep_arr = { rowSep };
            string[] valueSep_arr = { valueSep };
            List<string> split = new List<string>(contentStr.Split(rowSep_arr, System.StringSplitOptions.None));
            // Every row ends with the separator, so splitting leaves an empty last element;
            // "a<ENDVALUE>b<ENDROW>" gives two parts, one row.
            rowCount = split.Count - 1;
            foreach (string splittedString in split)
            {
                content.Add(new List<string>(splittedString.Split(valueSep_arr, System.StringSplitOptions.None)));
            }

            if (rowCount > 0)
            {
                colCount = content[0].Count;
            }
            else
            {
                colCount = 0;
            }

            // Drops that empty tail element. On an empty string there is one element, so the list
            // ends up empty and rowCount is 0.
            content.RemoveAt(content.Count - 1);
        }

        /// <summary>
        /// Takes the list without copying it, so later changes by the caller show here. colCount
        /// stays 0 when the list is empty.
        /// </summary>
        public TableContainer(List<List<string>> content)
        {
            this.content = content;
            rowCount = content.Count;
            if (rowCount > 0)
            {
                colCount = content[0].Count;
            }
        }

        /// <summary>
        /// The number of rows in this table
        /// </summary>
        public int rowCount { get; private set; }

        /// <summary>
        /// The number of columns in this table
        /// </summary>
        public int colCount { get; private set; }

        /// <summary>
        /// Returns all columns of a specific row
        /// </summary>
        /// <param name="r">Id of the row</param>
        /// <returns>all columns of a row as collection of strings</returns>
        public List<string> this[int r]
        {
            get => content[r];         
        }



        /// <summary>
        /// Returns a specific column of all rows as int
        /// </summary>
        /// <param name="colId">columnIndex</param>
        /// <returns>column of the table as int array</returns>
        public int[] ColumnToIntArray(int colId)
        {
            int[] colAsInt = new int[rowCount];
            for (int r = 0; r < rowCount; r++)
            {
                // Throws FormatException if a cell is not an integer.
                colAsInt[r] = int.Parse(this[r][colId]);
            }

            return colAsInt;
        }

        public string[] ColumnToStrArray(int colId)
        {
            string[] colAsStr = new string[rowCount];
            for (int r = 0; r < rowCount; r++)
            {
                colAsStr[r] = this[r][colId];
            }

            return colAsStr;
        }

        public int GetCell(int row, int col) 
        {        
            return int.Parse(this[row][col]);
        }

        /// <summary>
        /// Returns a string of the table with line breaks for rows and tabs for columns
        /// </summary>
        public override string ToString()
        {
            string rString = string.Empty;
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c++)
                {
                    rString += content[r][c] + "\t";
                }

                rString += "\n";
            }

            return rString;
        }
    }
}
