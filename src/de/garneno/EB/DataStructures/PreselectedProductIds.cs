/*
 * Keeps an array of preselected product ids. Setting it through the property marks the object to
 * survive scene loads, but writing the public field directly does not.
 */
using UnityEngine;

namespace de.garneno.EB.DataStructures
{
    public class PreselectedProductIds : MonoBehaviour
    {
        public int[] _preselectedProductIds;

        public int[] preselectedProductIds
        {
            get
            {
                return _preselectedProductIds;
            }
            set
            {            
                DontDestroyOnLoad(this);
                _preselectedProductIds = value;
            }
        }
    }
}
