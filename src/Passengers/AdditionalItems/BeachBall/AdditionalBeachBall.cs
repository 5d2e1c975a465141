/*
 * Turns the carried item into a loose drop when the holder is hit or knocked out. Activate
 * destroys the carried object, spawns dropPrefab at the same pose and clears the holder's
 * AdditionalItemsFactory.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.BeachBall
{
    public class AdditionalBeachBall : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
        
        private void Start()
        {
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
        }

        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            // Activate is also an event handler. Unity's overloaded null check is true once this
            // object has been destroyed, so a late event does nothing.
            if (this == null) return;
            
            // Destroy is deferred to the end of the frame, so the transform read by Instantiate
            // below is still valid.
            Destroy(gameObject);
            Instantiate(dropPrefab, transform.position, transform.rotation);
            base.Activate();
            
            _holder.AdditionalItemsFactory = null;
        }
        
        public override void Deactivate(bool fully = false)
        {
            if (!_isActivated) return;
            
            base.Deactivate(fully);
        }
    }
}
