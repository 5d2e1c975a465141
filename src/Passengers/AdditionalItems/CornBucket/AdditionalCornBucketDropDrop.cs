/*
 * Controls a small pickupable piece that scatters with a mostly horizontal random impulse. It
 * destroys itself after disappearTime, and on collision it pushes away passengers that carry
 * PassengerAI on the hit transform.
 */
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.CornBucket
{
    public class AdditionalCornBucketDropDrop : PickupableItem
    {
        [SerializeField] private float forceToApply;
        [SerializeField] private float hitPassengersForce;
        
        private float _appearTime;
        [SerializeField] private float disappearTime;
        [SerializeField] private LayerMask passengersMask;
        
        protected override void Start()
        {
            base.Start();
            
            ApplyForce();
            
            _appearTime = Time.time;
        }

        private void Update()
        {
            // Removes the piece once it has been alive longer than disappearTime, whether or not
            // it was picked up.
            if (Time.time - _appearTime > disappearTime)
                Destroy(gameObject);
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
        }
        
        public void ApplyForce()
        {
            // Sideways range ±0.45 but at most 0.1 upward, so pieces skid out rather than pop up.
            var randomForce = new Vector3(Random.Range(-0.45f, 0.45f), Random.Range(0f, 0.1f), Random.Range(-0.45f, 0.45f));
            rb.AddForce(randomForce * forceToApply, ForceMode.Impulse);
        }

        public override void OnCollisionEnter(Collision other)
        {
            base.OnCollisionEnter(other);
            
            if (((1 << other.transform.gameObject.layer) & passengersMask) > 0)
            {
                var passengerAI = other.transform.GetComponent<PassengerAI>();
                if (passengerAI != null)
                {
                    var direction = other.transform.position - transform.position;
                    // Same push shape as the other drops: a flat unit direction, a fixed 0.5 lift,
                    // then scaling by hitPassengersForce.
                    passengerAI.HandleGettingHit(new Vector3(direction.normalized.x, 0.5f, direction.normalized.z) 
                                                 * hitPassengersForce, 0, ForceMode.Impulse, false);
                }
            }
        }
    }
}
