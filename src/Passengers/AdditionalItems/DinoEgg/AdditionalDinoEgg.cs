/*
 * Gives a passenger a held egg that works once. When the holder is first hit or knocked out, the
 * egg destroys itself and spawns dropPrefab where it sat. It then marks itself activated and
 * clears the holder's AdditionalItemsFactory.
 */
using UnityEngine;


namespace Passengers.AdditionalItems.DinoEgg
{
    public class AdditionalDinoEgg: PassengerAdditionalItem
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
            
            // A destroyed component compares equal to null in Unity; this stops a late event call
            // from spawning a second drop.
            if (this == null)
            {
                return;
            }
            
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so transform can still be read here
            // for the spawn pose.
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
