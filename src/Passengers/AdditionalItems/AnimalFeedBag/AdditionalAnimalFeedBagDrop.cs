/*
 * A falling feed drop that can be picked up and plays a sound on spawn. On touching a layer in
 * collisionMask, it removes itself and leaves a decal on the bus floor.
 */
using Pickupables;
using UnityEngine;

namespace Passengers.AdditionalItems.AnimalFeedBag
{
    public class AdditionalAnimalFeedBagDrop : PickupableItem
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

        private void Explode(Vector3 collisionPosition)
        {
            Destroy(gameObject);
            GameObject decal = Instantiate(decalPrefab, collisionPosition, decalPrefab.transform.rotation);
            // The decal is parented to the bus's parent so it moves with it, then placed at
            // busFloorHeight in that local space.
            decal.transform.SetParent(_busTransform.parent);
            decal.transform.localPosition = new Vector3(decal.transform.localPosition.x, busFloorHeight,
                decal.transform.localPosition.z);
            // Random.Range with int arguments excludes the upper bound, so the decal's Z spin is 0
            // to 359 degrees.
            decal.transform.localRotation = Quaternion.Euler(decal.transform.localRotation.eulerAngles.x,
                decal.transform.localRotation.eulerAngles.y, UnityEngine.Random.Range(0, 360));
        }

        public override void OnCollisionEnter(Collision other)
        {
            // Tests whether the collider's layer bit is set in the mask: layer 8 matches a mask
            // containing 256.
            if ((collisionMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                Explode(other.GetContact(0).point);
            }
        }
    }

}
