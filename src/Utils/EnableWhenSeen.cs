/*
 * Shows a set of objects while the camera is near and faces this object's forward, and hides them
 * when it is not. Only horizontal directions count: y is dropped from both forwards before the dot
 * product. Showing waits timeToEnable seconds of the condition holding, and hiding waits
 * timeToDisable seconds of it failing.
 */
using UnityEngine;

namespace Utils
{
    public class EnableWhenSeen : MonoBehaviour
    {
        private Camera _mainCam;
        [SerializeField]
        private float showIndicatorAngle;
        [SerializeField]
        private float showDistance;
        private float _showAngleCos;
        [SerializeField]
        private float timeToEnable;
        private float _enableTimer;
        private bool _timerOn;
        [SerializeField]
        private float timeToDisable;
        private float _disableTimer;
        private bool _disableTimerOn;
        [SerializeField]
        private GameObject[] objectsToEnable;

        private Player.InteractableRaycast _interactableRaycast;

        private void Start()
        {
            _enableTimer = 0f;
            _mainCam = Camera.main;
            // With showIndicatorAngle 60, this is cos(-120°) = -0.5, so dot < -0.5 means the two
            // forwards are more than 120° apart, roughly facing each other within 60°.
            _showAngleCos = Mathf.Cos((showIndicatorAngle - 180f) * Mathf.Deg2Rad);
        }

        private void Update()
        {
            var dirToObj = transform.forward;
            dirToObj.y = 0;
            var camDir = _mainCam.transform.forward;
            camDir.y = 0;

            var dot = Vector3.Dot(dirToObj.normalized, camDir.normalized);
            var camObjDistance = Vector3.Distance(transform.position, _mainCam.transform.position);
            if (dot < _showAngleCos && camObjDistance < showDistance)
            {
                // The deadline is set only on the first frame of this state; the flags are swapped
                // so the other branch starts its timer afresh when the state changes.
                if (!_timerOn)
                {
                    _enableTimer = Time.time + timeToEnable;
                }

                _timerOn = true;
                _disableTimerOn = false;
                if (Time.time > _enableTimer)
                {
                    foreach (var t in objectsToEnable)
                    {
                        t.SetActive(true);
                    }
                }
            }
            else
            {
                if (!_disableTimerOn)
                {
                    _disableTimer = Time.time + timeToDisable;
                }

                _disableTimerOn = true;
                _timerOn = false;
                if (Time.time > _disableTimer)
                {
                    foreach (var t in objectsToEnable)
                    {
                        t.SetActive(false);
                    }
                }
            }
        }
    }
}
