/*
 * A thrown sunscreen pickup that bursts on touching a collisionMask layer. It destroys itself and
 * spawns a decal at the first contact point, parented to the bus's parent and laid on the floor
 * with a random spin.
 */
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.Sunscreen
{
    public class AdditionalSunscreenDrop : PickupableItem
    {
        [SerializeField] private GameObject decalPrefab;
        [SerializeField] private LayerMask collisionMask;
        [SerializeField] private AudioSource appearSound;
        [SerializeField] private float busFloorHeight;

        protected override void Start()
        {
            base.Start();

            appearSound.Play();
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
        }

        private void Explode(Vector3 collisionPosition)
        {
            Destroy(gameObject);

            GameObject decal = Instantiate(decalPrefab, collisionPosition, decalPrefab.transform.rotation);

            decal.transform.SetParent(_busTransform.parent);
            // Keeps x and z from the hit but forces the local height to busFloorHeight, so the
            // decal lies on the floor wherever the bottle struck.
            decal.transform.localPosition = new Vector3(decal.transform.localPosition.x, busFloorHeight,
                decal.transform.localPosition.z);
            // Integer Random.Range excludes its maximum, so the spin is a whole number of degrees
            // from 0 to 359.
            decal.transform.localRotation = Quaternion.Euler(decal.transform.localRotation.eulerAngles.x,
                decal.transform.localRotation.eulerAngles.y, Random.Range(0, 360));
        }

        public override void OnCollisionEnter(Collision other)
        {
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                Explode(other.GetContact(0).point);
            }
        }
    }
}
