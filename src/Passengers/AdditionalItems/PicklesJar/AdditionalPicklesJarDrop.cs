/*
 * Makes a spilled pickle. Start tosses it with a small random impulse and adds it to PicklesInBus;
 * picking it up counts it as collected and removes it from that count. Each collision with a
 * collisionMask layer, at most once per explodeCooldown, leaves a splat decal on the bus floor,
 * and the pickle itself stays.
 */
using Stats;
using UnityEngine;

namespace Passengers.AdditionalItems.PicklesJar
{
    public class AdditionalPicklesJarDrop : Pickupables.PickupableItem
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;

        [SerializeField] private GameObject decalPrefab;
        [SerializeField] private float forceToApply;
        [SerializeField] private LayerMask collisionMask;

        [SerializeField] private AudioSource appearSound;

        [SerializeField] private float busFloorHeight;

        [SerializeField] private float explodeCooldown;
        private float _explodeCooldownTimer;

        protected override void Start()
        {
            base.Start();

            ApplyForce();
            appearSound.Play();
            if (passengersManagerSocket?.Instance != null) passengersManagerSocket.Instance.PicklesInBus++;
        }

        public void ApplyForce()
        {
            // The horizontal parts span -0.15 to 0.15 and the vertical part 0 to 0.1. With
            // forceToApply 10, the impulse is at most 1.5 sideways per axis and 1 upward.
            Vector3 randomVector = new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(0f, 0.1f), Random.Range(-0.15f, 0.15f));
            rb.AddForce(randomVector * forceToApply, ForceMode.Impulse);
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);

            if (statsManagerSocket?.Instance != null) statsManagerSocket.Instance.PicklesCollected++;
            if (passengersManagerSocket?.Instance != null) passengersManagerSocket.Instance.PicklesInBus--;
        }

        private void Explode(Vector3 collisionPosition)
        {
            GameObject decal = Instantiate(decalPrefab, collisionPosition, decalPrefab.transform.rotation);
            decal.transform.SetParent(_busTransform.parent);
            // The decal is flattened onto busFloorHeight in the local space of the bus's parent,
            // whatever the height of the contact point.
            decal.transform.localPosition = new Vector3(decal.transform.localPosition.x, busFloorHeight, decal.transform.localPosition.z);
            // The int overload gives a whole-degree spin from 0 to 359 around the decal's local z
            // axis.
            decal.transform.localRotation = Quaternion.Euler(decal.transform.localRotation.eulerAngles.x, decal.transform.localRotation.eulerAngles.y, Random.Range(0, 360));
        }

        public override void OnCollisionEnter(Collision other)
        {
            // With explodeCooldown 1, a pickle that bounces several times within one second leaves
            // only one decal.
            if (Time.time < _explodeCooldownTimer) return;
            if ((collisionMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                Explode(other.GetContact(0).point);
                _explodeCooldownTimer = Time.time + explodeCooldown;
            }
        }
    }
}
