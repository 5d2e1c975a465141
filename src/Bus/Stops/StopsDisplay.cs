/*
 * Scrolls a stop-name label leftward along its own right axis while the bus moves, wrapping it
 * from local x below -initialOffset back to +initialOffset. New names from the route controller
 * wait for the next wrap, so the text never changes mid-scroll. If the bus is stopped when a wrap
 * happens, scrolling halts until the bus starts moving again.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Utils;

namespace Bus.Stops
{
    public class StopsDisplay : MonoBehaviour
    {
        private RouteController _routeController;
        private BusUnit _busUnit;
        
        [SerializeField] private TMP_Text stopNameTMP;
        [SerializeField] private float initialOffset;
        private float _resetOffset;
        [SerializeField] private float moveSpeed;
        private bool _moveName = true;
        /// <summary>
        /// Starts true, so a name that arrives before any scrolling shows at once; it is cleared on
        /// every moving frame and set only on the frame of a wrap.
        /// </summary>
        private bool _hasBeenReset = true;
        
        private void Start()
        {
            _routeController = GetComponentInParent<RouteController>();
            _busUnit = GetComponentInParent<BusUnit>();
            
            _routeController.OnIncrementStop += (_, name, _) =>
            {
                if (name != null)
                {
                    StartCoroutine(SetStopNameOnReset(name));
                }
            };
            _busUnit.OnStartMoving += () => _moveName = true;
            
            _resetOffset = -initialOffset;
        }


        private void Update()
        {
            if (!_moveName)
                return;

            _hasBeenReset = false;
            stopNameTMP.rectTransform.position -= stopNameTMP.rectTransform.right * moveSpeed * Time.deltaTime;
            if (stopNameTMP.rectTransform.localPosition.x < _resetOffset)
            {
                stopNameTMP.rectTransform.localPosition = new Vector3(initialOffset, 0, 0);
                _hasBeenReset = true;
                if (_busUnit.IsStopped)
                {
                    _moveName = false;
                }
            }
        }

        IEnumerator SetStopNameOnReset(string name)
        {
            yield return new WaitUntil(() => _hasBeenReset);
            stopNameTMP.text = StaticUtils.RemoveDiacritics(name);
        }
    }
}
