/*
 * Trigger volume that keeps a light lever's list of objects in its area current, counting only
 * objects on layers in the given mask.
 */
using UnityEngine;

namespace Bus.Night
{
    public class LightLeverTrigger : MonoBehaviour
    {
        [SerializeField] private LightLever lightLever;
        [SerializeField] private LayerMask saveLitObjectsMask;

        private void OnTriggerEnter(Collider other)
        {
            // Layer test: an object on layer 8 gives 1 << 8 = 256, so it counts only if the mask
            // has that bit set.
            if ((saveLitObjectsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                if (!lightLever.ObjectsInArea.Contains(other.gameObject))
                {
                    lightLever.ObjectsInArea.Add(other.gameObject);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if ((saveLitObjectsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                if (lightLever.ObjectsInArea.Contains(other.gameObject))
                {
                    lightLever.ObjectsInArea.Remove(other.gameObject);
                }
            }
        }
    }
}
