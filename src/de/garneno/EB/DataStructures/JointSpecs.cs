/*
 * Holds the allowed joint size range and its step width, read as floats from columns 1 to 3 of row
 * 0 of a table.
 */
using de.garneno.EB.DB;

namespace de.garneno.EB.DataStructures
{
    public class JointSpecs
    {
        public float minSize { get; private set; }
        public float maxSize { get; private set; }
        public float stepWidth { get; private set; }

        public JointSpecs(TableContainer jointSpecs)
        {
            minSize = float.Parse(jointSpecs[0][1]);
            maxSize = float.Parse(jointSpecs[0][2]);
            stepWidth = float.Parse(jointSpecs[0][3]);
        }

        /// <summary>
        /// When minSize equals maxSize, for example 3 and 3, there is only one size to choose, so
        /// this returns false.
        /// </summary>
        public bool MenuRequired
        {
            get
            {
                return minSize < maxSize;
            }
        }
    }
}
