/*
 * Makes a world item that the player can pick up, and that rides along with the bus while it sits
 * inside the bus trigger. After spawning, the item cannot be collided with or interacted with
 * until enableColliderDelay has passed. Entering a bus-layer trigger parents the item under that
 * trigger's parent and cancels any pending removal. Leaving the trigger unparents it and starts a
 * timed shrink-and-destroy. Interact hides the item and destroys it after a pickup. Subclasses
 * extend Interact and OnTriggerEnter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;
using Utils;

namespace Pickupables
{
    public class PickupableItem : TakeableItem, IInteractable
    {
        /// <summary>
        /// Set while the item is inside a bus trigger. OnTriggerExit checks it, so an exit that had
        /// no matching enter does not start a removal.
        /// </summary>
        protected bool _isInBus = false;
        [SerializeField] private Collider itemCollider;
        [SerializeField] private float enableColliderDelay;
        [SerializeField] private LayerMask busMask;
        [SerializeField] private LayerMask collisionSoundMask;
        [SerializeField] protected Rigidbody rb;
        [SerializeField] private float destroyDelay;
        /// <summary>
        /// Handle to the pending RemoveItemWithDelay run. It is kept so that re-entering the bus
        /// can stop the run before the item is destroyed.
        /// </summary>
        private Coroutine _removeCoroutine;

        [SerializeField] private AudioSource pickupSound;
        [SerializeField] protected AudioSource hitSound;
        [SerializeField] private AudioSource droppedSound;
        
        protected Transform _busTransform;
        protected Bus.BusUnit _busUnit;

        private bool _isInteractable = true;
        public bool IsInteractable => _isInteractable;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0f;

        protected bool _isInWater = false;
    
        public bool IsInWater { get => _isInWater; set => _isInWater = value; }

        protected override void Start()
        {
            base.Start();
            // Collider and interaction start off together, so a freshly spawned item cannot be
            // grabbed or hit at once. The coroutine turns both back on after the delay.
            itemCollider.enabled = false;
            _isInteractable = false;
            StartCoroutine(EnableColliderWithDelay(enableColliderDelay));
        }

        private IEnumerator EnableColliderWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            itemCollider.enabled = true;
            _isInteractable = true;
        }

        public virtual void Interact(GameObject interactor)
        {
            if (!_isInteractable) return;
            // Clearing _isInteractable at the end, together with the guard above, lets a second
            // call during the hide animation do nothing.
            OnTaken();
            pickupSound.Play();
            HideItem(() => { Destroy(gameObject); }, false);
            _isInteractable = false;
        }

        public virtual void OnTriggerEnter(Collider other)
        {
            if ((busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                if (_removeCoroutine != null)
                {
                    StopCoroutine(_removeCoroutine);
                    _removeCoroutine = null;
                }
                _isInBus = true;
                _busTransform = other.transform;
                _busUnit = _busTransform.GetComponentInParent<Bus.BusUnit>();
                // The item is reparented to the trigger's parent rather than the trigger itself,
                // so it moves with the bus body.
                transform.SetParent(other.transform.parent);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_isInBus && (busMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                transform.SetParent(null);
                // Removal waits destroyDelay seconds, then spends 0.5 seconds scaling down, and
                // only then destroys the object.
                _removeCoroutine = StartCoroutine( RemoveItemWithDelay(destroyDelay));
                _isInBus = false;
            }
        }

        public virtual void OnCollisionEnter(Collision other)
        {
            if((collisionSoundMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                hitSound.Play();
            }
        }

        private IEnumerator RemoveItemWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Waiting on the nested coroutine makes Destroy run only after the shrink has
            // finished.
            yield return StartCoroutine( StaticUtils.ChangeScale(transform, Vector3.zero, .5f));
            Destroy(gameObject);
        }
        
        public void ApplyForce(Vector3 force)
        {
            // Impulse applies the whole force at once, so the force acts as a sudden change in
            // momentum.
            rb.AddForce(force, ForceMode.Impulse);
        }

        public void PlayDroppedSound()
        {
            droppedSound.Play();
        }
    }
}
