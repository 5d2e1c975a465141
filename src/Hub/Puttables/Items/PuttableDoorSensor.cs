/*
 * Links the sensor to the nearest DoorButton in the scene once, at start. It then opens that
 * button's doors when the player enters and closes them when the player leaves. If no button
 * exists, both handlers do nothing.
 */
namespace Hub.Puttables.Items
{
    using Bus.Doors;
    using UnityEngine;

    public class PuttableDoorSensor : MonoBehaviour
    {
        private DoorButton _nearestDoorButton;

        private void Start()
        {
            // The search covers only buttons that exist when Start runs. A button spawned later is
            // never picked up.
            DoorButton[] doorButtons = FindObjectsOfType<DoorButton>();
            float distance = float.MaxValue;

            foreach (DoorButton doorButton in doorButtons)
            {
                var currentDistance = Vector3.Distance(transform.position, doorButton.transform.position);
                // The strict less-than comparison keeps the first button found when two are
                // equally close.
                if (currentDistance < distance)
                {
                    distance = currentDistance;
                    _nearestDoorButton = doorButton;
                }
            }
        }

        public void HandlePlayerTriggerEnter()
        {
            if (_nearestDoorButton == null)
            {
                return;
            }
            _nearestDoorButton.OpenDoors();
            // Flag is set after opening and cleared before closing, marking doors as controlled by
            // the sensor.
            _nearestDoorButton.OpenedBySensor = true;
        }

        public void HandlePlayerTriggerExit()
        {
            if (_nearestDoorButton == null)
            {
                return;
            }
            // The flag is cleared before CloseDoors runs, so the button no longer sees the doors
            // as sensor-held when it closes them.
            _nearestDoorButton.OpenedBySensor = false;
            _nearestDoorButton.CloseDoors();
        }
    }
}
