/*
 * Plays the blow sound while enabled, fading it in through a coroutine, and stops it when
 * disabled. On every physics step, it pushes each cloud that overlaps its trigger along the fan's
 * local right axis. When a cloud leaves the trigger, the fan starts that cloud's StopBeingBlownOn
 * coroutine with an argument of 3.
 */
using Shopkeepers;
using Stats;
using UnityEngine;
using Utils;

namespace Handing.Shop.SellableItems.Fan
{
    public class Fan : MonoBehaviour
    {
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        [SerializeField] private AudioSource blowSound;
        [SerializeField] private LayerMask cloudMask;
        [SerializeField] private float blowForce;
        private void OnEnable()
        {
            blowSound.Play();
            StartCoroutine(StaticUtils.GraduallyStartAudio(blowSound, 0.25f));
        }
        private void OnTriggerStay(Collider other)
        {
            // The collider's layer index picks one bit of the mask. For example, layer 8 gives bit
            // 256, so the test passes only if layer 8 is in cloudMask.
            if ((cloudMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                // The collider may sit on a child object, so the search walks up the parents.
                // Objects on a cloud layer that have no FlyingCloud are ignored.
                var cloud = other.GetComponentInParent<FlyingCloud>();
                if (cloud == null)
                    return;
                cloud.GetBlownOn(transform.right, blowForce);
            }
        }
        private void OnTriggerExit(Collider other)
        {
            if ((cloudMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                var cloud = other.GetComponentInParent<FlyingCloud>();
                if (cloud == null)
                    return;
                StartCoroutine(cloud.StopBeingBlownOn(3f));
            }
        }

        private void OnDisable()
        {
            blowSound.Stop();
        }
    }
}
