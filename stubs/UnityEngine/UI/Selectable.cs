// Stand-in for UnityEngine.UI.Selectable (Unity UI package): the interactable flag of Button, Slider, Toggle, Dropdown.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }
}
