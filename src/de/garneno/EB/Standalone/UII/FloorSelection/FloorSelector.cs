/*
 * Chooses the PatternShaderManager of the floor that this trigger overlaps and raises FloorChanged
 * when that choice changes. Trigger enter and exit keep a list of touched FloorCollider objects.
 * Each Update collapses them to one per manager and, when several remain, picks the one whose
 * middle lies closest to the horizontal forward direction. The last pick is remembered, so the
 * selection stays put when no floor is touched.
 */
using System.Collections.Generic;
using System.Linq;
using de.garneno.EB.Universal.PSM;
using UnityEngine;
using VRTK;


namespace de.garneno.EB.Standalone.UII.FloorSelection
{
    /// <summary>
    /// Klasse welche erkennt ob der aktuelle Boden von einem Triggerboden getroffen wird.
    /// Als Objekt ist sie am FingerRoot zu platzieren. Sie braucht einen BoxCollider mit TriggerModus.
    /// </summary>
    public class FloorSelector : MonoBehaviour
    {
        /// <summary>
        /// May hold the same collider more than once; it is emptied on the first Update, so
        /// anything entered before then is dropped.
        /// </summary>
        public List<FloorCollider> activeFloors;
        public FloorCollider first_last_Selected;
        private PatternShaderManager _selected;
        private bool firstUpdate = true;
        public PatternShaderManager Selected
        {
            get { return this._selected; }
            private set
            {
                // Assigned every frame from Update, so this check limits FloorChanged to actual
                // changes.
                if (_selected == value)
                    return;
                _selected = value;
                FloorChangedEventArgs e = new FloorChangedEventArgs(Selected); //Selected ist der private _Selected
                OnFloorChanged(e);
            }
        }


        public event FloorChangedEvent FloorChanged;


        void Start()
        {
            activeFloors = new List<FloorCollider>();
        }

        void OnTriggerEnter(Collider other)
        {
            FloorCollider floorCollider = other.GetComponent<FloorCollider>();
            if (floorCollider)
            {
                activeFloors.Add(floorCollider);
            }
        } // End of OnTriggerEnter()

        void OnTriggerExit(Collider other)
        {
            FloorCollider floorCollider = other.GetComponent<FloorCollider>();
            if (floorCollider)
            {
                // Loops so that every copy is removed, not only the first.
                while (activeFloors.Contains(floorCollider))
                {
                    activeFloors.Remove(floorCollider);
                }
            }
        } // End of OnTriggerExit()

        private List<FloorCollider> GetActiveFloors()
        {
            // Keeps the first collider for each manager in list order: [A(m1), B(m1), C(m2)] gives
            // [A, C].
            var distinctFloors = new List<FloorCollider>();

            foreach (FloorCollider floor in activeFloors)
            {
                var add = true;

                foreach (FloorCollider fc in distinctFloors)
                {
                    if (fc.manager != floor.manager)
                        continue;
                    add = false;
                    break;
                }

                if (add)
                    distinctFloors.Add(floor);
            }

            return distinctFloors;
        }

        private float AngleToFloor(FloorCollider floor)
        {
            Vector2 lookDirection = new Vector2(transform.forward.x, transform.forward.z);
            Debug.DrawRay(transform.position, new Vector3(lookDirection.x, 0, lookDirection.y), Color.red);

            // Both vectors leave out y, so height plays no part and the result lies between 0 and
            // 180 degrees; facing +z with a floor middle at +1 x and +1 z gives 45.
            Vector2 floorDirection = new Vector2(floor.middle.position.x - transform.position.x, floor.middle.position.z - transform.position.z);
            Debug.DrawRay(transform.position, new Vector3(floorDirection.x, 0, floorDirection.y), Color.blue);

            return Vector2.Angle(lookDirection, floorDirection);
        }

        private PatternShaderManager GetActivePatternManager()
        {
            var floors = GetActiveFloors();
            if (floors.Count <= 1)
            {
                if ( floors.Count>0 ){
                    first_last_Selected = floors[0];
                    return first_last_Selected.manager;
                }
                else
                {
                    // A destroyed FloorCollider counts as false in Unity, giving null here.
                    return first_last_Selected ? first_last_Selected.manager : null;
                }
            }

            var floorAngles = new List<float>();
            foreach (FloorCollider floor in floors)
            {
                floorAngles.Add(AngleToFloor(floor));
            }

            string log = string.Empty;
            foreach (float angle in floorAngles)
            {
                log += angle + " ";
            }

            var minimum = floorAngles.Min();

            // IndexOf finds the first minimum, so equal angles go to the earlier floor.
            first_last_Selected = floors[floorAngles.IndexOf(minimum)];
            return first_last_Selected.manager;
        }

        protected virtual void OnFloorChanged(FloorChangedEventArgs e)
        {
            FloorChangedEvent handler = FloorChanged;
            // Copying the event to a local and using ?. means having no subscribers is fine.
            handler?.Invoke(this, e);
        }

        void Update()
        {
            if(firstUpdate)
            {
                activeFloors = new List<FloorCollider>();
                firstUpdate = false;
            }
            Selected = GetActivePatternManager();
        }
    } // end of public class FloorSelector 
}
