/*
 * Every frame, reparents this object under the assigned transform and snaps its position and
 * rotation to it.
 */
using UnityEngine;

namespace Utils
{
    public class DynamicallySetParent : MonoBehaviour
    {
        [SerializeField]
        private Transform parent;

        private void Update()
        {
            transform.SetParent(parent);
            transform.position = parent.position;
            transform.rotation = parent.rotation;
        }
    }
}
