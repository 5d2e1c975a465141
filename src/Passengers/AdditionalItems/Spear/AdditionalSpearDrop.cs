/*
 * A flying spear pickup thrown by AdditionalSpear. Start gives it an impulse along its own up
 * axis, and for setNotThrownTime seconds its collisions inside the bus count as hits. A hit on a
 * stuckMask layer that lands near the tip and close to head-on pins the spear in place. A hit on
 * another AI passenger resets the flight impulse and calls the victim's hit handler; if no one is
 * held yet, it also knocks the victim out and makes their nearest ragdoll bone follow
 * catchPassengerLocation. Picking the spear up, or the ragdoll dropping its copy target, releases
 * the held passenger and restores their knockout state.
 */
using Stats;
using Pickupables;
using UnityEngine;
using System.Linq;
using Utils.Ragdolls;

namespace Passengers.AdditionalItems.Spear
{
    public class AdditionalSpearDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private AudioSource appearSound;
        [SerializeField] private float forceToApply;
        [SerializeField] private float setNotThrownTime;
        private float _appearTime;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private LayerMask stuckMask;
        /// <summary>
        /// Starts true so the spear can hit from its first frame; Update clears it after
        /// setNotThrownTime, and StickSpear clears it on sticking.
        /// </summary>
        private bool _isThrown = true;
        private Passenger _holder;
        [SerializeField] private Transform catchPassengerLocation;
        [SerializeField] private Transform tipLocation;
        [SerializeField] private float maxTipDistance;
        [SerializeField] private float maxImpactAngle;
        private Passenger _caughtPassenger;
        private RagdollBone _caughtBone;
        /// <summary>
        /// Knockout state from before the catch, so releasing does not wake a passenger who was
        /// already knocked out.
        /// </summary>
        private bool _caughtPassengerWasKnockedOut;
        [SerializeField] private AudioSource hitPassengerSound;
        [SerializeField] private AudioSource stuckSound;

        public Passenger Holder
        {
            set => _holder = value;
        }

        protected override void Start()
        {
            base.Start();

            ApplyForce();

            appearSound.Play();
            _appearTime = Time.time;
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);

            // Picking the spear up frees a pinned passenger before the spear is carried off.
            if (_caughtPassenger != null)
            {
                UncatchPassenger();
            }

            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.SpearsCollected += 1;
            }
        }

        public void ApplyForce()
        {
            // Impulse mode changes velocity by forceToApply divided by mass along the spear's up
            // axis, the same axis the stick test compares with the surface normal.
            rb.AddForce(transform.up * forceToApply, ForceMode.Impulse);
        }

        private void Update()
        {
            // Ends the hitting window: with setNotThrownTime 1.5, a spear spawned at time 20 stops
            // hitting after time 21.5.
            if (_isThrown && Time.time - _appearTime > setNotThrownTime)
            {
                _isThrown = false;
            }
        }

        public override void OnCollisionEnter(Collision collision)
        {
            base.OnCollisionEnter(collision);

            if (!_isThrown)
            {
                return;
            }

            if (!_isInBus)
            {
                return;
            }

            // Bit test of the collided layer against the mask; layer 8 checks bit 1 << 8 = 256.
            if ((stuckMask.value & (1 << collision.transform.gameObject.layer)) > 0)
            {
                // Picks the contact point closest to tipLocation so that only tip hits can stick.
                ContactPoint closestContact = collision.contacts[0];
                float closestDistance = Vector3.Distance(tipLocation.position, closestContact.point);

                foreach (var contact in collision.contacts)
                {
                    float distance = Vector3.Distance(tipLocation.position, contact.point);

                    if (distance < closestDistance)
                    {
                        closestContact = contact;
                        closestDistance = distance;
                    }
                }

                if (closestDistance > maxTipDistance)
                {
                    return;
                }

                // Angle between the flight axis and the inward surface normal; 0 degrees is
                // head-on, so with maxImpactAngle 30 a glancing hit at 50 degrees does not stick.
                float impactAngle = Vector3.Angle(transform.up, -closestContact.normal);
                if (impactAngle > maxImpactAngle)
                {
                    return;
                }

                stuckSound.Play();
                StickSpear(closestContact);
            }

            else if ((passengersMask.value & (1 << collision.transform.gameObject.layer)) > 0)
            {
                Passenger otherPassenger = collision.transform.GetComponentInParent<Passenger>();
                // Ignores the thrower and immune passengers.
                if (otherPassenger == _holder || otherPassenger.IsImmuned)
                {
                    return;
                }

                PassengerAI otherAI = collision.transform.GetComponentInParent<PassengerAI>();

                if (otherAI == null)
                {
                    return;
                }

                // Skips a passenger whose ragdoll already has a bone copying a location, so an
                // already pinned body is not caught again.
                if (collision.transform.GetComponentInParent<PassengerRagdollController>().HasBoneThatCopiesLocation
                    == true) 
                {
                    return;
                }

                hitPassengerSound.Play();

                // Zeroing the velocity before reapplying the impulse makes the spear carry on at
                // launch speed instead of bouncing off the body.
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                ApplyForce();

                otherAI.HandleGettingHit(Vector3.zero, 0f, ForceMode.Impulse);

                // One spear holds at most one passenger; later victims are only hit.
                if (_caughtPassenger == null)
                {
                    CatchPassenger(otherPassenger);
                }
            }
        }

        private void StickSpear(ContactPoint contact)
        {
            // Offset from the tip to the pivot, used to place the spear so its tip sits exactly on
            // the contact point.
            Vector3 offset = transform.position - tipLocation.position;

            transform.position = contact.point + offset;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.useGravity = false;
            // Freezing every position and rotation axis with gravity off leaves the spear fixed in
            // the surface until it is picked up.
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY
                | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX 
                | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
            _isThrown = false;
        }

        private void CatchPassenger(Passenger passenger)
        {
            _caughtPassenger = passenger;
            PassengerFight fightController = _caughtPassenger.GetComponent<PassengerFight>();
            // Stores the prior state before SetIsKnockedOut overwrites it.
            _caughtPassengerWasKnockedOut = fightController.IsKnockedOut;
            fightController.SetIsKnockedOut();

            PassengerRagdollController ragdollController = _caughtPassenger.GetComponent<PassengerRagdollController>();
            // The ragdoll event lets the body free itself through the same release path as pickup.
            ragdollController.OnLocationToCopyNullified += UncatchPassenger;

            // Needs at least one ragdoll bone, since First throws on an empty sequence.
            var nearestBoneToCatchLocation = ragdollController.RagdollBones.OrderBy(
                b => Vector3.Distance(b.transform.position, catchPassengerLocation.position)).First();
            _caughtBone = nearestBoneToCatchLocation;

            _caughtBone.LocationToCopy = catchPassengerLocation;
        }

        private void UncatchPassenger()
        {
            // Both pickup and the ragdoll event call this, so a second call finds no passenger and
            // does nothing.
            if(_caughtPassenger == null)
            {
                return;
            }

            _caughtBone.LocationToCopy = null;
            // Wakes only passengers that the spear itself knocked out.
            if (_caughtPassengerWasKnockedOut == false)
            {
                _caughtPassenger.GetComponent<PassengerFight>().UnsetIsKnockedOut();
            }
            _caughtPassengerWasKnockedOut = false;
            _caughtPassenger = null;
            _caughtBone = null;

            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.PassengersUnpierced += 1;
            }
        }
    }
}
