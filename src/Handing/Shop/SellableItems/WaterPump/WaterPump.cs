/*
 * Plays the pump sound while enabled. On every physics step that a collider on a masked layer with
 * a water surface trigger overlaps it, it pumps that water by pumpForce.
 */
using Shopkeepers;
using Stats;
using UnityEngine;
using Utils;
using Utils.Triggers;

namespace Handing.Shop.SellableItems.WaterPump {
    public class WaterPump : MonoBehaviour {

        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private AudioSource pumpSound;

        [SerializeField] LayerMask triggerMask;
        [SerializeField] float pumpForce;

        private void OnEnable() {
            pumpSound.Play();
            StartCoroutine(StaticUtils.GraduallyStartAudio(pumpSound, .25f));
        }

        public void OnTriggerStay(Collider other) {
            // Layer bit test: an object on layer 4 gives 1 << 4 = 16, which must be set in the
            // mask.
            if((triggerMask.value & (1 << other.transform.gameObject.layer)) > 0) {
                var script = other.GetComponent<WaterSurfaceTrigger>();
                if(script == null) {
                    return;
                }
                script.PumpWater(pumpForce);
            }
        }

        private void OnDisable() {
            pumpSound.Stop();
        }

    }
}
