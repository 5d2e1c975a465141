/*
 * Button linking a group of BusDoor components. Pressing it toggles each door open or closed based
 * on that door's own state, unless the button is broken or held by a sensor, in which case only a
 * deactivated sound plays. Other code can open, close or break all doors together, and setting
 * OpenedBySensor passes the flag on to every door.
 */
using UnityEngine;
using Utils;

namespace Bus.Doors
{
    public class DoorButton : MonoBehaviour, IInteractable
    {
        [SerializeField] private int orderId;
        public int OrderId => orderId;
        
        [SerializeField] private BusDoor[] doors;

        [SerializeField] private AudioSource pressSound;
        [SerializeField] private AudioSource deactivatedSound;
        [SerializeField] private float openTime;
        private bool _isBroken;
        public bool IsBroken => _isBroken;
        private bool _openedBySensor;
        [SerializeField] private Animator animator;

        public bool IsInteractable => true;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0;
        public bool OpenedBySensor
        {
            get => _openedBySensor;
            set
            {
                _openedBySensor = value;
                SetDoorsOpenedBySensor(value);
            }
        }
        
        public void Interact(GameObject interactor)
        {
            // Blocked presses still give feedback through the deactivated sound but skip the press
            // animation.
            if (_isBroken || _openedBySensor)
            {
                deactivatedSound.Play();
                return;
            }
            
            animator.SetTrigger("Press");
            
            pressSound.Play();
            // Each door toggles separately, so doors in different states swap rather than all
            // ending alike; a door's own flags may still refuse the change.
            foreach (var door in doors)
            {
                if (door.IsOpen)
                {
                    door.Close();
                }
                else
                {
                    door.Open();
                }
            }
        }

        public void Break()
        {
            _isBroken = true;
            foreach (var door in doors)
            {
                // Breaking the button breaks every linked door too, which forces them shut and
                // locked.
                door.Break();
            }
        }

        public void OpenDoors()
        {
            foreach (var door in doors)
            {
                door.Open();
            }
        }
        
        public void CloseDoors()
        {
            foreach (var door in doors)
            {
                door.Close();
            }
        }

        private void SetDoorsOpenedBySensor(bool value)
        {
            foreach (var door in doors)
            {
                door.OpenedBySensor = value;
            }
        }
    }
}
