/*
 * Runs one swing of the bought hammer. Enabling the object plays the start sound and keeps the hit
 * collider off until the attack clip has finished. The collider is then turned on and the camera
 * shake event is raised. Any controller on the controller layers that is in the bus and enters the
 * collider is destroyed on the spot, unlocks an achievement and consumes one hammer use.
 */
using System.Collections;
using Controllers;
using Player;
using Shop.Consumables;
using UnityEngine;

namespace Handing.Shop.SellableItems.InspectorHammer
{
    public class InspectorHammer : MonoBehaviour
    {
        [SerializeField] private ConsumablesManagerSocket consumablesManagerSocket;
        
        [SerializeField] private LayerMask controllerMask;
        [SerializeField] private Collider col;
        
        [SerializeField] private CameraShakeEventArgs cameraShakeEventArgs;
        public CameraShakeEvent OnImpactInAnimation;
        
        [SerializeField] private AudioSource startAttackSound;
        [SerializeField] private AudioSource endAttackSound;
        [SerializeField] private AudioSource impactSound;

        [SerializeField] private AnimationClip attackClip;

        private void OnTriggerEnter(Collider other)
        {
            // Layer test: bit 1 << layer must be set in the mask. For example, layer 8 needs the
            // bit with value 256.
            if (((1 << other.transform.gameObject.layer) & controllerMask.value) > 0)
            {
                var controller = other.GetComponent<Controller>();
                if (controller != null && controller.IsInBus)
                {
                    controller.GetDestroyedAtPlace();
                    
                    SteamManager.Instance.UnlockAchievement("ACH_HAMMER_DEFEAT_INSPECTOR");
                    
                    impactSound.Play();
                    consumablesManagerSocket.Instance.UseInspectorHammer();
                }
            }
        }

        private void OnEnable()
        {
            startAttackSound.Play();
            col.enabled = false;

            // The coroutine starts again on every enable. Unity stops it if the object is
            // deactivated first, and the collider then stays off.
            StartCoroutine(OnImpactWithDelay(attackClip.length));
        }

        private IEnumerator OnImpactWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            endAttackSound.Play();
            col.enabled = true;
            OnImpactInAnimation.Invoke(cameraShakeEventArgs);
        }
    }
}
