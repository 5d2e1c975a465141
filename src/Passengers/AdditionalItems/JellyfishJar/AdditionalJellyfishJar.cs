/*
 * Gives a passenger a held jar that works once. When the holder is first hit or knocked out, the
 * jar destroys itself and spawns dropPrefab where it sat. It then marks itself activated and
 * clears the holder's AdditionalItemsFactory.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.JellyfishJar
{
    public class AdditionalJellyfishJar: PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
        
        private void Start()
        {
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
        }
        
        public override void Activate()
        {
            if (!_canBeUsed)
            {
                return;
            }
            
            if (_isActivated)
            {
                return;
            }
            
            // A destroyed component compares equal to null, so an event arriving after destruction
            // cannot spawn a second drop.
            if (this == null)
            {
                return;
            }
            
            Destroy(gameObject);
            // Destroy is deferred to the end of the frame, so this transform is still valid for
            // the spawn pose.
            Instantiate(dropPrefab, transform.position, transform.rotation);
            
            base.Activate();
            _holder.AdditionalItemsFactory = null;
        }

        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated)
            {
                return;
            }
            
            base.Deactivate(fully);
        }
    }
}
