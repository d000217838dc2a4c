/*
 * Holds one page of items, keyed by id and limited to itemsPerPage, and reparents them under this
 * object with zero local z offset and no local rotation; ClearPage detaches them all and starts an
 * empty dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UII
{
    public class MaterialPage : MonoBehaviour
    {
        //Objekt referenz zu den materialien einer seite
        public Dictionary<int, GameObject> materials;
        [HideInInspector] public int itemsPerPage;

        private void Awake()
        {
            materials = new Dictionary<int, GameObject>();
        }

        /// <summary>
        /// Fügt ein item zu der seite hinzu.
        /// </summary>
        public bool AddItem(int id, GameObject item, bool worldPosStays = true)
        {
            // The limit is checked before assigning, so a full page refuses even an id it already
            // holds; below the limit, an existing id is overwritten without detaching the previous
            // object.
            if (materials.Count < itemsPerPage)
            {
                materials[id] = item;
                materials[id].transform.SetParent(transform, worldPosStays);
                var rectTransform = materials[id].GetComponent<RectTransform>();
                rectTransform.anchoredPosition3D = new Vector3(rectTransform.anchoredPosition3D.x, rectTransform.anchoredPosition3D.y, 0);
                materials[id].GetComponent<RectTransform>().localRotation = Quaternion.identity;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Löscht die Seite.
        /// </summary>
        public void ClearPage()
        {
            foreach (KeyValuePair<int, GameObject> info in materials)
            {
                info.Value.transform.parent = null;
            }

            materials = new Dictionary<int, GameObject>();
        }
    }

}
