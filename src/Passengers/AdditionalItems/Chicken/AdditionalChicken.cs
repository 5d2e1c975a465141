/*
 * Gives the holder a chicken that escapes when the holder is hit or knocked out. In that case the
 * held item is destroyed, a loose chicken drop spawns in its place, and the holder's
 * AdditionalItemsFactory is cleared.
 */
using UnityEngine;

namespace Passengers.AdditionalItems.Chicken
{ 
    public class AdditionalChicken : PassengerAdditionalItem
    {
        [SerializeField] private GameObject dropPrefab;
       
        private void Start()
        {
            // Subscribes to both events, so Activate may run twice. The guards in Activate stop
            // the second call.
            _holder.OnGettingHit += Activate;
            OnHolderKnockedOut += Activate;
        }
        
        public override void Activate()
        {
            if (!_canBeUsed) return;
            if (_isActivated) return;
            // Uses Unity's overloaded equality, so this returns when the component was already
            // destroyed but the event still fires.
            if (this == null) return;

            // Destroy takes effect at the end of the frame, so transform is still valid for the
            // Instantiate below.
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
