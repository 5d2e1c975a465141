/*
 * Lets card-paying passengers pay at the pillar. On a fixed interval it scans nearby passengers
 * and sends unserved card payers toward it. Passengers who then enter its trigger are marked as
 * paid, given change and given a ticket. Like the pump, it breaks at random and is repaired
 * through IInteractable. While broken, it stops scanning and serving.
 */
namespace Hub.Puttables.Items
{
    using System.Collections;
    using Passengers;
    using UnityEngine;
    using Utils;

    public class PuttablePOSPillar : MonoBehaviour, IInteractable
    {
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private float checkPassengersRadius;
        [SerializeField] private float checkPassengersInterval;
        private float _lastCheckPassengersTime;
        /// <summary>
        /// This is the trigger that drives HandlePassengersTriggerEnter. Break disables it and Fix
        /// enables it again.
        /// </summary>
        [SerializeField] private Collider checkPassengersCollider;

        [SerializeField] private AudioSource scanSound;
        [SerializeField] private ParticleSystem scanParticleSystem;
        [SerializeField] private AudioSource fixSound;
        [SerializeField] private AudioSource breakSound;
        [SerializeField] private ParticleSystem breakParticleSystem;

        [SerializeField] private Color brokenColor;
        [SerializeField] private float brokenColorTickTime;
        private Coroutine _brokenColorChangeCoroutine;

        [SerializeField] private float breakDecisionCooldown;
        private float _lastBreakDecisionTime;
        [SerializeField] private float breakChance;
        private bool _isBroken;
        private bool _isInteractable;
        /// <summary>
        /// This is true only between Break and Fix, so the pillar accepts the repair interaction
        /// only while broken.
        /// </summary>
        public bool IsInteractable => _isInteractable;

        [SerializeField] private int fixCost;
        public int InteractCost => fixCost;
        public bool IsHold => false;
        public float HoldTime => 0;

        private void Start()
        {
            _lastCheckPassengersTime = Time.time;
            _lastBreakDecisionTime = Time.time;
        }

        private void Update()
        {
            // The scan runs at most once per checkPassengersInterval and skips while broken. For
            // example, an interval of 2 means an OverlapSphere of checkPassengersRadius every 2
            // seconds.
            if (!_isBroken && Time.time - _lastCheckPassengersTime > checkPassengersInterval)
            {
                _lastCheckPassengersTime = Time.time;
                Collider[] hitColliders =
                    Physics.OverlapSphere(transform.position, checkPassengersRadius, passengersMask);
                foreach (Collider hitCollider in hitColliders)
                {
                    Passenger passenger = hitCollider.GetComponent<Passenger>();
                    if (passenger == null || !passenger.IsInBus)
                    {
                        continue;
                    }

                    // This is the same filter as the trigger handler. A card payer is skipped only
                    // when it has both paid and got its ticket. A card payer missing either one is
                    // sent to the pillar.
                    if (passenger.PaymentType != PaymentTypes.Card || (passenger.HasPaid && passenger.GotTicket))
                    {
                        continue;
                    }

                    // Passes the local position: the pillar is a child of the bus, and SetDestination
                    // takes a point in the bus's frame.
                    hitCollider.GetComponent<PassengerAI>().SetDestination(transform.localPosition);
                }
            }

            // This is the same break roll as the pump. At most one roll happens per
            // breakDecisionCooldown, and the pillar breaks when Random.value falls below
            // breakChance.
            if (!_isBroken && Time.time - _lastBreakDecisionTime > breakDecisionCooldown)
            {
                _lastBreakDecisionTime = Time.time;
                if (Random.value < breakChance)
                {
                    Break();
                }
            }

            // Clears any tint left mid-fade when Fix stops the flashing coroutine.
            if (!_isBroken && meshRenderer.material.color != Color.white)
            {
                meshRenderer.material.color = Color.white;
            }
        }

        private void Break()
        {
            breakSound.Play();
            breakParticleSystem.Play();
            // Detaching keeps the break particles in place in the world. Fix parents them back to
            // the pillar.
            breakParticleSystem.transform.SetParent(null);
            _isInteractable = true;
            _isBroken = true;
            // With the trigger off and _isBroken set, no passenger can be served until the pillar
            // is fixed.
            checkPassengersCollider.enabled = false;
            _brokenColorChangeCoroutine = StartCoroutine(PlayBrokenColorChange());
        }

        private void Fix()
        {
            if (_brokenColorChangeCoroutine != null)
            {
                StopCoroutine(_brokenColorChangeCoroutine);
            }

            _brokenColorChangeCoroutine = null;

            fixSound.Play();
            _isBroken = false;
            _isInteractable = false;
            breakParticleSystem.Stop();
            breakParticleSystem.transform.SetParent(transform);
            checkPassengersCollider.enabled = true;
            // The break timer restarts from the moment of repair.
            _lastBreakDecisionTime = Time.time;
        }

        public void HandlePassengersTriggerEnter(Collider other)
        {
            // This covers trigger events that still arrive in the same frame the pillar breaks.
            if (_isBroken)
            {
                return;
            }

            var passenger = other.GetComponent<Passenger>();
            if (passenger == null || !passenger.IsInBus)
            {
                return;
            }

            if (passenger.PaymentType != PaymentTypes.Card || (passenger.HasPaid && passenger.GotTicket))
            {
                return;
            }

            // Serving is done in a coroutine that waits for IsInBus before setting the payment
            // flags.
            StartCoroutine(WaitUntilInBusAndServePassenger(passenger));
        }

        private IEnumerator WaitUntilInBusAndServePassenger(Passenger passenger)
        {
            // WaitUntil checks the condition once per frame. If the passenger is already in the
            // bus, the flags are set on the first check.
            yield return new WaitUntil(() => passenger.IsInBus);
            passenger.HasPaid = true;
            passenger.GotChange = true;
            passenger.GotTicket = true;
            scanSound.Play();
            scanParticleSystem.Play();
        }

        public void Interact(GameObject interactor)
        {
            Fix();
        }

        /// <summary>
        /// One cycle fades to brokenColor and back to white, each half taking brokenColorTickTime /
        /// 2. Fix stops the coroutine directly.
        /// </summary>
        private IEnumerator PlayBrokenColorChange()
        {
            while (_isBroken)
            {
                yield return StartCoroutine(StaticUtils.ChangeRenderersColor(
                    new() { meshRenderer },
                    brokenColor,
                    brokenColorTickTime / 2));

                yield return StartCoroutine(StaticUtils.ChangeRenderersColor(
                    new() { meshRenderer },
                    Color.white,
                    brokenColorTickTime / 2));
            }
        }
    }
}
