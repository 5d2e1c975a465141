/*
 * Thrown grenade that is reused by enabling and disabling the same object. Enabling resets its
 * pose and parent, consumes one grenade, and keeps it hidden and frozen during the throw
 * animation. A coroutine then shows it and launches it along the camera's view. It explodes on a
 * collision-layer hit after canExplodeTime or once explodeTime has passed. The explosion makes
 * eligible passengers in range legal and paid and lowers their discontent, then deactivates the
 * grenade, which resets it for the next throw.
 */
using System.Collections;
using Passengers;
using Shop.Consumables;
using UnityEngine;

namespace Handing.Shop.SellableItems.TicketsGrenade
{
    public class TicketsGrenade : MonoBehaviour
    {
        
        [SerializeField] private ConsumablesManagerSocket consumablesManagerSocket;
        [SerializeField] private Collider col;
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private Rigidbody rb;
        [SerializeField] private float forceToApply;
        [SerializeField] private float explosionRadius;
        [SerializeField] private float discontentDecrease;
        [SerializeField] private AudioSource hitSound;
        [SerializeField] private AudioSource startThrowSound; 
        [SerializeField] private AudioSource endThrowSound; 
        [SerializeField] private AudioSource explodeSound;
        
        private Camera _mainCam;
        [SerializeField] private AnimationClip throwClip;
        [SerializeField] private float throwAnimationOffset;

        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private LayerMask busMask;
        
        /// <summary>
        /// Set by entering a bus trigger and kept across throws. The launched grenade is parented
        /// to it.
        /// </summary>
        private Transform _busTransform;

        [SerializeField] private float canExplodeTime;
        [SerializeField] private float explodeTime;
        /// <summary>
        /// -1 means not yet thrown. Otherwise it holds the time the grenade appeared, which both
        /// explosion timers measure from.
        /// </summary>
        private float _appearTime = -1;

        [SerializeField] private ParticleSystem explosionParticles;

        private int _passengersAffected;

        private Transform _initialParent;
        private Vector3 _initialPosition;
        private Vector3 _initialRotation;

        /// <summary>
        /// Recorded once so that OnEnable can return the grenade to its starting spot after an
        /// earlier throw moved or reparented it.
        /// </summary>
        private void Awake() 
        {
            _mainCam = Camera.main;
            _initialParent = transform.parent;
            _initialPosition = transform.localPosition;
            _initialRotation = transform.localEulerAngles;
        }

        private void OnEnable()
        {
            transform.SetParent(_initialParent);
            transform.localPosition = _initialPosition;
            transform.localEulerAngles = _initialRotation;
            
            // Explode hands the particles to the bus so they keep playing after this object is
            // disabled; they are taken back here.
            explosionParticles.transform.SetParent(transform);
            explosionParticles.transform.localPosition = Vector3.zero;
            
            // Reset for every throw so the five-passenger achievement counts only this explosion.
            _passengersAffected = 0;
            
            startThrowSound.Play();
            col.enabled = false;
            meshRenderer.enabled = false;
            rb.constraints = RigidbodyConstraints.FreezeAll;
            
            // For example, a 1.2 s clip with a 0.3 s offset makes the grenade appear after 0.9 s.
            StartCoroutine(OnThrownWithDelay(throwClip.length - throwAnimationOffset));
            
            consumablesManagerSocket.Instance.UseTicketsGrenade();
        }

        private void Update()
        {
            if (_appearTime == -1) return;

            if (Time.time - _appearTime > explodeTime)
            {
                Explode();
            }
        }

        private IEnumerator OnThrownWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            
            _appearTime = Time.time;
            
            meshRenderer.enabled = true;
            col.enabled = true;
            // 0 equals RigidbodyConstraints.None, which frees every axis for the throw.
            rb.constraints = 0;

            endThrowSound.Play();

            // If no bus trigger has been entered yet, _busTransform is null and the grenade moves
            // to the scene root.
            transform.SetParent(_busTransform);

            // The direction is not normalized. Forward (0, 0, 1) plus up (0, 1, 0) / 3 gives (0,
            // 0.33, 1), with a length of about 1.05, so the impulse is slightly above forceToApply
            // and tilted upward.
            ApplyForce(_mainCam.transform.forward + _mainCam.transform.up / 3);
        }

        

        private void ApplyForce(Vector3 dir)
        {
            rb.AddForce(dir * forceToApply, ForceMode.Impulse);
        }
        
        private void OnCollisionEnter(Collision other)
        {
            if (((1 << other.transform.gameObject.layer) & collisionMask.value) > 0)
            {
                hitSound.Play();

                // Contacts within canExplodeTime of appearing only play the hit sound.
                if (Time.time - _appearTime > canExplodeTime)
                {
                    Explode();
                }
            }
        }

        private void Explode()
        {
            var cols = Physics.OverlapSphere(transform.position, explosionRadius, passengersMask);

            foreach (var col in cols)
            {
                // A passenger is found whether its component sits on the overlapping collider or
                // on one of its parents.
                var passenger = col.GetComponent<Passenger>();
                if (passenger == null)
                {
                    passenger = col.GetComponentInParent<Passenger>();
                }
                if (passenger != null && !passenger.InInteraction && passenger.IsInBus)
                {
                    if (passenger.PaymentType is
                        PaymentTypes.TravelPassIncorrect or PaymentTypes.CardInvalid or PaymentTypes.CashFake or PaymentTypes.None)
                    {
                        passenger.BecomeLegal();
                    }

                    // PaymentType is read again after BecomeLegal, so these branches see whatever
                    // type that call leaves.
                    if (passenger.PaymentType is PaymentTypes.Card or PaymentTypes.Cash)
                    {
                        passenger.HasPaid = true;
                        passenger.GotChange = true;
                        passenger.GotTicket = true;
                    }
                    else if (passenger.PaymentType is PaymentTypes.TravelPassCorrect)
                    {
                        passenger.ShowedTravelPass = true;
                        passenger.HasPaid = true;
                        passenger.GotChange = true;
                        passenger.GotTicket = true;
                    }
                    
                    passenger.DecreaseDiscontent(discontentDecrease, false);
                    _passengersAffected++;
                }
            }

            if (_passengersAffected >= 5)
            {
                SteamManager.Instance.UnlockAchievement("ACH_TICKET_GRENADE_5_PASSENGERS");
            }

            // PlayClipAtPoint plays from a temporary source at this position, so the sound is not
            // cut off when the object is deactivated just below.
            AudioSource.PlayClipAtPoint(explodeSound.clip, transform.position, explodeSound.volume);
            
            explosionParticles.Play();
            explosionParticles.transform.SetParent(_busTransform);
            
            // Deactivating runs OnDisable, which stops the coroutine and restores the hidden,
            // frozen, not-thrown state.
            gameObject.SetActive(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (((1 << other.transform.gameObject.layer) & busMask.value) > 0)
            {
                // While inside a bus trigger, the grenade is parented to that trigger's parent so
                // it moves with the bus. Leaving any bus trigger detaches it to the scene root.
                transform.SetParent(other.transform.parent);
                _busTransform = other.transform;
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (((1 << other.transform.gameObject.layer) & busMask.value) > 0)
            {
                transform.SetParent(null);
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            
            col.enabled = false;
            meshRenderer.enabled = false;
            rb.constraints = RigidbodyConstraints.FreezeAll;
            _appearTime = -1;
        }
    }
}
