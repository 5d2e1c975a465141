/*
 * Makes this object follow another object's position and rotation, either in Update or, when
 * _inLateUpdate is set, in LateUpdate, after every Update has moved the source. When the source is
 * gone, only this component is destroyed.
 */
using UnityEngine;

namespace Utils
{
    public class CopyPositionAndRotation : MonoBehaviour
    {
        [SerializeField]
        private GameObject objectToCopyFrom;
        [SerializeField]
        private Vector3 posOffset;
        [SerializeField]
        private bool locally;
        [SerializeField]
        private bool _inLateUpdate;

        private void Update()
        {
            if (_inLateUpdate)
            {
                return;
            }
            
            if (objectToCopyFrom == null)
            {
                Destroy(this);
                return;
            }
            // Locally applies posOffset in the source's space, rotation and scale included: with
            // the source turned 90° about Y, an offset of (0,0,1) ends up one unit along world +X.
            // Otherwise the offset is added in world space.
            if (locally)
            {
                transform.position = objectToCopyFrom.transform.TransformPoint(posOffset);
                transform.rotation = objectToCopyFrom.transform.rotation;
            }
            else
            {
                transform.position = objectToCopyFrom.transform.position + posOffset;
                transform.rotation = objectToCopyFrom.transform.rotation;
            }
        }

        private void LateUpdate()
        {
            if (!_inLateUpdate)
            {
                return;
            }
            
            if (objectToCopyFrom == null)
            {
                Destroy(this);
                return;
            }
            if (locally)
            {
                transform.position = objectToCopyFrom.transform.TransformPoint(posOffset);
                transform.rotation = objectToCopyFrom.transform.rotation;
            }
            else
            {
                transform.position = objectToCopyFrom.transform.position + posOffset;
                transform.rotation = objectToCopyFrom.transform.rotation;
            }
        }
    }
}
