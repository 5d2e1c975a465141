/*
 * Pushes clouds that stay inside this object's trigger along the object's local right axis. When a
 * cloud leaves the trigger, the blower starts that cloud's three-second stop routine.
 */
namespace Hub.Puttables.Items
{
    using Utils;
    using UnityEngine;

    public class PuttableCloudBlower : MonoBehaviour
    {
        [SerializeField] private LayerMask cloudMask;
        [SerializeField] private float blowForce;

        private void OnTriggerStay(Collider other)
        {
            // This is a layer-mask test. For a collider on layer 8, 1 << 8 is 256, so the branch
            // runs only if bit 256 is set in cloudMask.
            if ((cloudMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                FlyingCloud cloud = other.GetComponentInParent<FlyingCloud>();
                if (cloud == null)
                {
                    return;
                }

                cloud.GetBlownOn(transform.right, blowForce);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if ((cloudMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                FlyingCloud cloud = other.GetComponentInParent<FlyingCloud>();
                if (cloud == null)
                {
                    return;
                }

                // The coroutine runs on this blower rather than on the cloud, so Unity stops it if
                // the blower is disabled or destroyed.
                StartCoroutine(cloud.StopBeingBlownOn(3f));
            }
        }
    }
}
