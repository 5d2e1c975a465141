/*
 * Models a bus window that can be broken and then repaired by interaction. Breaking swaps the
 * material and plays effects. Above water it also starts an air leak that pulls passenger ragdolls
 * and pickupable items toward the window on every physics step. Underwater it only plays water
 * effects and pulls nothing. Nearby objects are found by sphere scans run at most once per
 * interval, and Interact repairs the window and counts the repair when a stats manager is present.
 */
using System.Collections.Generic;
using System.Linq;
using Passengers;
using Pickupables;
using Shopkeepers;
using Stats;
using UnityEngine;
using Utils;
using Utils.Ragdolls;

namespace Bus.Windows
{
    public class BreakableWindow : MonoBehaviour, IInteractable
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private Material defaultMaterial;
        [SerializeField] private Material brokenMaterial;
        [SerializeField] private ParticleSystem breakParticles;
        [SerializeField] private AudioSource breakSound;
        [SerializeField] private AudioSource repairSound;

        private bool _isBroken;
        private bool _isInteractable;
        [SerializeField] private int timeToRepair;
        /// <summary>
        /// The hold time reported by HoldTime: copied from timeToRepair at start, zeroed by
        /// UnsetIsHold and restored by SetIsHold.
        /// </summary>
        private int _timeToRepair;
        [SerializeField] private Collider col;
        
        [SerializeField] private bool isUnderwater;
        
        [SerializeField] private ParticleSystem waterPouringParticles;
        [SerializeField] private AudioSource waterPouringSound;
        
        [SerializeField] private AudioSource airHissSound;
        [SerializeField] private ParticleSystem airLeakParticles;
        
        [SerializeField] private Transform attractLocation;
        [SerializeField] private float radiusToAttractPassengers;
        [SerializeField] private float radiusToAttractPickupables;
        [SerializeField] private float attractForce;
        [SerializeField] private float checkForThingsInterval;
        /// <summary>
        /// Time of the last scan. It is set at the break, so the first scan comes one interval
        /// later; broken at 10 s with a 0.5 s interval, the first scan runs on the first physics
        /// step after 10.5 s.
        /// </summary>
        private float _checkForThingsTimer;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private LayerMask pickupablesMask;
        /// <summary>
        /// Colliders from the previous scan; only colliders absent from it are treated as new.
        /// </summary>
        private Collider[] _passengersColliders;
        private Collider[] _pickupablesColliders;
        private List<PassengerRagdollController> _passengersRagdolls;
        private List<Rigidbody> _pickupablesRigidbodies;

        #region Getters and setters

        public bool IsBroken => _isBroken;
        public bool IsInteractable => _isInteractable;
        public int InteractCost => 0;
        public bool IsHold => _isHold;
        public float HoldTime => _timeToRepair;
        
        
        public Collider Collider => col;

        public bool IsUnderwater
        {
            get { return isUnderwater; }
            set { isUnderwater = value; }
        }

        #endregion
        
        
        private void Start()
        {
            _timeToRepair = timeToRepair;
            // Both effect objects become children of the window's parent instead of the window.
            waterPouringParticles.transform.SetParent(transform.parent);
            airLeakParticles.transform.SetParent(transform.parent);
        }

        public void Interact(GameObject interactor)
        {
            RepairWindow();
            
            if (statsManagerSocket.Instance != null)
                statsManagerSocket.Instance.WindowsRepaired++;
        }

        public void BreakWindow()
        {
            meshRenderer.material = brokenMaterial;
            _isBroken = true;
            _isInteractable = true;
            breakParticles.Play();
            breakSound.Play();

            // The tracking lists are rebuilt on each above-water break, so objects gathered during
            // an earlier break are not pulled again.
            if (!isUnderwater)
            {
                _checkForThingsTimer = Time.time;
                
                _passengersRagdolls = new List<PassengerRagdollController>();
                _passengersColliders = new Collider[] { };
                
                _pickupablesRigidbodies = new List<Rigidbody>();
                _pickupablesColliders = new Collider[] { };
                
                StartCoroutine(StaticUtils.GraduallyStartAudio(airHissSound, 0.25f));
                airLeakParticles.Play();
                return;
            }
            
            StartCoroutine(StaticUtils.GraduallyStartAudio(waterPouringSound, 0.25f));
            waterPouringParticles.Play();
        }

        /// <summary>
        /// Does not check that the window is broken and leaves the tracking lists as they are;
        /// pulling stops because FixedUpdate returns early once _isBroken is false.
        /// </summary>
        public void RepairWindow()
        {
            meshRenderer.material = defaultMaterial;
            _isBroken = false;
            _isInteractable = false;
            repairSound.Play();

            if (!isUnderwater)
            {
                StartCoroutine(StaticUtils.GraduallyStopAudio(airHissSound, 0.5f));
                airLeakParticles.Stop();
                return;
            }
            
            StartCoroutine(StaticUtils.GraduallyStopAudio(waterPouringSound, 0.5f));
            waterPouringParticles.Stop();
        }

        void FixedUpdate()
        {
            if (!_isBroken)
                return;

            if (!isUnderwater)
            {
                // Overlap scans are throttled to one per interval, but the pull force is applied
                // every physics step to whatever was collected.
                if (Time.time - _checkForThingsTimer > checkForThingsInterval)
                {
                    _checkForThingsTimer = Time.time;
                    CheckForPassengers();
                    CheckForPickupables();
                }
                
                AttractPassengers();
                AttractPickupables();
            }
        }

        private void AttractPassengers()
        {
            foreach (var ragdoll in _passengersRagdolls)
            {
                if (ragdoll == null)
                    continue;
                
                // Each ragdoll root is pulled toward attractLocation with a force of constant size
                // attractForce, whatever its distance; entries destroyed since the scan are
                // skipped.
                Vector3 direction = attractLocation.position - ragdoll.RagdollRoot.position;
                ragdoll.ApplyForceToRagdoll(direction.normalized * attractForce, ForceMode.Force);
            }
        }
        
        private void AttractPickupables()
        {
            foreach (var pickupableRb in _pickupablesRigidbodies)
            {
                if (pickupableRb == null)
                    continue;
                
                // Pickupables are pulled toward the window's own position, not toward
                // attractLocation.
                Vector3 direction = transform.position - pickupableRb.position;
                pickupableRb.AddForce(direction.normalized * attractForce, ForceMode.Force);
            }
        }

        private void CheckForPassengers()
        {
            Collider[] hitColliders = Physics.OverlapSphere(transform.position, radiusToAttractPassengers, passengersMask);
    
            foreach (var c in hitColliders)
            {
                // Only colliders missing from the previous scan are handled, so a passenger that
                // stays inside the sphere is not re-added at each scan.
                if (_passengersColliders.Length == 0 || !_passengersColliders.Contains(c))
                {
                    PassengerAI passengerAi = c.GetComponent<PassengerAI>();
                    if (passengerAi == null)
                        passengerAi = c.GetComponentInParent<PassengerAI>();
                    
                    if (passengerAi != null)
                    {
                        _passengersRagdolls.Add(passengerAi.GetComponent<PassengerRagdollController>());
                        // Zero force and zero magnitude set off the hit reaction without a push;
                        // the pull itself comes from AttractPassengers.
                        passengerAi.HandleGettingHit(Vector3.zero, 0, ForceMode.Impulse, false);
                    }
                }
            }

            // Replaced wholesale, so a collider that leaves and later re-enters counts as new
            // again.
            _passengersColliders = hitColliders;
        }

        private void CheckForPickupables()
        {
            Collider[] hitColliders = Physics.OverlapSphere(transform.position, radiusToAttractPickupables, pickupablesMask);
        
            foreach (var c in hitColliders)
            {
                if (_pickupablesColliders.Length == 0 || !_pickupablesColliders.Contains(c))
                {
                    PickupableItem pickupable = c.GetComponentInParent<PickupableItem>();
                    if (pickupable != null)
                    {
                        // Uses the Rigidbody on the object that holds PickupableItem, which may be
                        // a parent of the collider that was hit.
                        _pickupablesRigidbodies.Add(pickupable.GetComponent<Rigidbody>());
                    }
                }
            }

            _pickupablesColliders = hitColliders;
        }
        
        /// <summary>
        /// Starts true, so a repair needs a hold of timeToRepair; UnsetIsHold makes it instant by
        /// zeroing HoldTime.
        /// </summary>
        private bool _isHold = true;
        public void UnsetIsHold()
        {
            _isHold = false;
            _timeToRepair = 0;
        }

        public void SetIsHold()
        {
            _isHold = true;
            _timeToRepair = timeToRepair;
        }
    }
}
