/*
 * A burning torch pickup that pops out with a small random impulse and burns for burnTime seconds.
 * While burning, it bumps any AI passenger it touches upward and plays a sound. After the burn
 * time, Update stops the fire sound and particles, and picking the torch up adds to the
 * collected-torches stat.
 */
using Stats;
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.Torch
{
    public class AdditionalTorchDrop : PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;

        [SerializeField] private float forceToApply;

        [SerializeField] private AudioSource appearSound;
        [SerializeField] private float burnTime;
        private float _appearTime;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private float burnForce;
        [SerializeField] private AudioSource burnSound;
        [SerializeField] private AudioSource passengerBurnedSound;

        [SerializeField] private ParticleSystem fireParticles;

        private bool _isBurning = true;

        protected override void Start()
        {
            base.Start();

            ApplyForce();

            appearSound.Play();
            _appearTime= Time.time;
        }

        private void Update()
        {
            // The flag only ever goes from true to false, so once past burnTime the torch never
            // burns again.
            if (Time.time - _appearTime > burnTime)
            {
                _isBurning = false;
                burnSound.Stop();
                fireParticles.Stop();
            }
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);

            if (statsManagerSocket?.Instance != null)
            {
                statsManagerSocket.Instance.TorchesCollected += 1;
            }
        }

        public void ApplyForce()
        {
            // x and z in the range ±0.2 and y from 0 to 0.3 give a short toss with no downward
            // part, scaled by forceToApply as an impulse.
            Vector3 direction = new Vector3(
                Random.Range(-0.2f, 0.2f),
                Random.Range(0f, 0.3f),
                Random.Range(-0.2f, 0.2f)
            );

            rb.AddForce(direction * forceToApply, ForceMode.Impulse);
        }

        public override void OnCollisionEnter(Collision collision)
        {
            base.OnCollisionEnter(collision);

            if (!_isBurning)
            {
                return;
            }

            if ((passengersMask.value & (1 << collision.transform.gameObject.layer)) > 0)
            {
                // Reads PassengerAI from the collided transform itself, so a hit on a child
                // collider that lacks it is ignored.
                PassengerAI colPassenger = collision.transform.GetComponent<PassengerAI>();

                if (colPassenger == null)
                {
                    return;
                }

                passengerBurnedSound.Play();
                colPassenger.HandleGettingHit(Vector3.up * burnForce, 0f, ForceMode.Impulse, false);
            }
        }
    }
}
