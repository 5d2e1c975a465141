/*
 * Draws a bus route's progress bar: a slider that tracks progress along the route and, unless
 * isShort is set, one icon for each bus stop after the first. Assigning Route resets the slider
 * and takes stop 0's percentage as an offset. UpdateProgress then shifts incoming progress by that
 * offset, wrapping it when it loops. SetControllerIcon and SetShopkeeperIcon swap an icon's sprite
 * and start a looping pulse coroutine. That coroutine runs until StopAlertAnimation sets
 * _alertIndex back to -1. OnEnable restarts the pulse after a deactivation, and in short mode a
 * single shortRouteIcon stands in for all the stop icons.
 */
using System.Collections;
using System.Collections.Generic;
using Endless;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Routes
{
    public class Routebar : MonoBehaviour
    {
        [SerializeField] private EndlessManagerSocket endlessManagerSocket;
        [SerializeField] private Slider routeSlider;
        private Route _route;
        /// <summary>
        /// The null placeholder at index 0 stands in for stop 0, which gets no icon. This way, for
        /// icons added by the loop, _icons[i] matches BusStopsPercentages[i].
        /// </summary>
        private List<Image> _icons = new List<Image> { null };
        [SerializeField] private Sprite stopSprite;
        [SerializeField] private Sprite controllerSprite;
        [SerializeField] private Sprite shopkeeperSprite;
        [SerializeField] private TMP_Text lastStopTMP;
        [SerializeField] private TMP_Text nextStopTMP;
        [SerializeField] private AudioSource notificationControllerSound;
        [SerializeField] private AudioSource notificationShopkeeperSound;
        [SerializeField] private float alertTargetScale;
        [SerializeField] private float alertTickDuration;
        /// <summary>
        /// -1 means no alert is running. Any other value is the icon being pulsed, or 0 in short
        /// mode.
        /// </summary>
        private int _alertIndex = -1;
        private float _routeOffset;
        private bool _isDisabled;

        [SerializeField] private bool isShort;
        [SerializeField] private Image shortRouteIcon;

        /// <summary>
        /// Setting a route rebuilds the bar at once. A null value is stored but leaves the slider
        /// and icons untouched.
        /// </summary>
        public Route Route { set { _route = value; InitializeRoutebar(); } }
        public float RouteOffset => _routeOffset;
        public bool IsDisabled { set => _isDisabled = value; }

        private void InitializeRoutebar()
        {
            if (_route == null) return;

            routeSlider.value = 0;
            // Example: with percentages {0.2, 0.5, 0.9}, the offset is 0.2, so stop 0 sits at the
            // slider's left edge.
            _routeOffset = _route.BusStopsPercentages[0];
            if (isShort) return;
            // Instantiate stops icons
            GenerateStopIcons();
        }

        private void OnEnable()
        {
            // Checked only when the bar is enabled. If the flag is set, the object switches itself
            // off again as soon as it is activated.
            if (_isDisabled)
            {
                gameObject.SetActive(false);
                return;
            }
            // Coroutines won't run when the controller is disabled, so we need to check if there is an alert to be played when it reactivates
            if (_alertIndex != -1) StartCoroutine(PlayAlertAnimation(_alertIndex));
        }

        private void GenerateStopIcons()
        {
            // Starts at 1 because stop 0 is the origin at the slider's left edge. With 3
            // percentages, this creates 2 icons.
            for (int i = 1; i < _route.BusStopsPercentages.Length; i++)
            {
                float t = _route.BusStopsPercentages[i];
                // Create a 'empty' GameObject with a RectTransform and an Image component
                var iconGO =  new GameObject("StopIcon", typeof(Image));
                iconGO.transform.SetParent(transform);
                iconGO.transform.localScale = Vector3.one;
                var img = iconGO.GetComponent<Image>();
                var rt = iconGO.GetComponent<RectTransform>();
            
                // Assign sprite depending on position
                if (i == _route.BusStopsPercentages.Length - 1)
                {
                    img.sprite = controllerSprite;
                }
                else if (i == _route.BusStopsPercentages.Length - 2)
                {
                    img.sprite = shopkeeperSprite;
                }
                else
                {
                    img.sprite = stopSprite;
                }
                img.SetNativeSize();
            
                // Position the icon accordingly
                rt.anchorMax = new Vector2(0, 0.5f);
                rt.anchorMin = new Vector2(0, 0.5f);
                rt.anchoredPosition = new Vector2((t-_routeOffset) * routeSlider.GetComponent<RectTransform>().rect.width, 0);

                _icons.Add(img);
            }
        }

        public void SetControllerIcon(int index)
        {
            if (isShort)
            {
                shortRouteIcon.sprite = controllerSprite;
                shortRouteIcon.SetNativeSize();
                StartCoroutine(PlayAlertAnimation(index));
                return;
            }
            // An out-of-range index is ignored without an error. Index 0 is the null placeholder,
            // so it must not be passed in non-short mode.
            if(index < 0 || index >= _icons.Count) return;
            _icons[index].sprite = controllerSprite;
            _icons[index].SetNativeSize();
            StartCoroutine(PlayAlertAnimation(index));
        }

        public void PlayControllerNotificationSound()
        { notificationControllerSound.Play(); }
        public void SetShopkeeperIcon(int index)
        {
            if (isShort)
            {
                shortRouteIcon.sprite = shopkeeperSprite;
                shortRouteIcon.SetNativeSize();
                StartCoroutine(PlayAlertAnimation(index));
                return;
            }
            if(index < 0 || index >= _icons.Count)  return;
            _icons[index].sprite = shopkeeperSprite;
            _icons[index].SetNativeSize();
            StartCoroutine(PlayAlertAnimation(index));
        }

        public void PlayShopkeeperNotificationSound()
        { notificationShopkeeperSound.Play(); }

        public void UpdateProgress(float value)
        {
            // When looping, the value will reset from 1 to 0, so we set it back relative to its offset
            if (value - _routeOffset < 0) routeSlider.value = 1 + (value - _routeOffset);
            else routeSlider.value = Mathf.Clamp01(value - _routeOffset);
        }

        /// <summary>
        /// Changes the slider's upper bound to the endless manager's chunk distance. This depends
        /// on endlessManagerSocket.Instance being set.
        /// </summary>
        public void SetStraightChunkMaxValue() => routeSlider.maxValue = endlessManagerSocket.Instance.StraightChunkDistance;
        public void SetCornerChunkMaxValue() => routeSlider.maxValue = endlessManagerSocket.Instance.CornerChunkDistance;

        public void SetStopsIndeces(int lastStopIndex, int nextStopIndex)
        {
            // Both labels may start hidden, so they are switched on before the raw indices are
            // written to them.
            lastStopTMP.gameObject.SetActive(true);
            nextStopTMP.gameObject.SetActive(true);

            lastStopTMP.text = lastStopIndex.ToString();
            nextStopTMP.text = nextStopIndex.ToString();
        }

        private IEnumerator PlayAlertAnimation(int index)
        {
            if (isShort)
            {
                _alertIndex = 0;

                // Each pass grows the icon and shrinks it back, each half taking alertTickDuration
                // / 2. For example, a duration of 0.5 gives 0.25 up and 0.25 down. The loop ends
                // only when _alertIndex becomes -1 or the coroutine is stopped.
                while (_alertIndex != -1)
                {
                    yield return StaticUtils.ChangeScale(shortRouteIcon.transform, new Vector3(alertTargetScale, alertTargetScale, alertTargetScale), alertTickDuration / 2);
                    yield return StaticUtils.ChangeScale(shortRouteIcon.transform, new Vector3(1, 1, 1), alertTickDuration / 2);
                }
            }
            _alertIndex = index;

            while (_alertIndex != -1)
            {
                yield return StaticUtils.ChangeScale(_icons[index].transform, new Vector3(alertTargetScale, alertTargetScale, alertTargetScale), alertTickDuration / 2);
                yield return StaticUtils.ChangeScale(_icons[index].transform, new Vector3(1, 1, 1), alertTickDuration / 2);
            }
        }

        public void ResetShortRouteIcon()
        {
            shortRouteIcon.sprite = stopSprite;
            shortRouteIcon.SetNativeSize();
            StopAlertAnimation();
        }
        /// <summary>
        /// StopAllCoroutines stops every coroutine on this component. The scale is then reset,
        /// because stopping mid-pulse can leave the icon enlarged.
        /// </summary>
        public void StopAlertAnimation()
        {
            if (isShort)
            {
                StopAllCoroutines();
                shortRouteIcon.transform.localScale = Vector3.one;
                _alertIndex = -1;
                return;
            }
            // Returns early when no alert is running (-1), so the call does nothing in that case.
            if(_alertIndex < 0 || _alertIndex >= _icons.Count) return;
            StopAllCoroutines();
            _icons[_alertIndex].transform.localScale = Vector3.one;
            _alertIndex = -1;
        }
    }
}
