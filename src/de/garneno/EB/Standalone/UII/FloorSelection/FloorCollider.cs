/*
 * Ties a floor object to a PatternShaderManager, falling back at Start to one found on this object
 * or a parent when none is assigned. It also defines event data naming the manager that became
 * active.
 */
using de.garneno.EB.Universal.PSM;
using UnityEngine;

namespace de.garneno.EB.Standalone.UII.FloorSelection
{
    public class FloorCollider : MonoBehaviour
    {
        public Transform middle;

        public PatternShaderManager manager;


        public void Start()
        {
            if(manager == null)
            {
                manager = GetComponentInParent<PatternShaderManager>();
            }
        }

    }

    public class FloorChangedEventArgs : System.EventArgs
    {
        private PatternShaderManager activeManager;

        public FloorChangedEventArgs(PatternShaderManager activeManager)
        {
            this.activeManager = activeManager;
        }

        public PatternShaderManager ActiveManager { get => activeManager; private set => activeManager = value; }
    }

}
