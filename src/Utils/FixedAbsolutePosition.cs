/*
 * Each frame, places this object at its parent's world position plus a world-space offset,
 * ignoring parent rotation.
 */
using UnityEngine;

namespace Utils
{
    public class FixedAbsolutePosition : MonoBehaviour
    {
        [SerializeField]
        private Vector3 offset;

        private void Update()
        {
            transform.position = offset + transform.parent.position;
        }
    }
}
