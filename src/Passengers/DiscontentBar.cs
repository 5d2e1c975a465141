/*
 * Drives a UI slider that shows a discontent value, animating each change over
 * discontentAnimationDuration and swapping a face sprite whenever the value crosses one of
 * facesThresholds. Alongside the fill, up to three marker objects (controller, shopkeeper and an
 * optional dinosaur one) are placed at heights proportional to the fill rect's height, either at
 * once or through a timed lerp. Value and threshold changes run as coroutines, so the component
 * must be active for them to take effect. RectTransforms are cached in Start and fetched again on
 * demand when a threshold call arrives first. BlockEnabling lets other code keep the whole bar
 * switched off.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Passengers
{
    public class DiscontentBar : MonoBehaviour
    {
        [SerializeField] private Slider discontentSlider;
        [SerializeField] private Image discontentFace;
        /// <summary>
        /// facesSprites[i] is shown once the value reaches facesThresholds[i]; the two arrays are
        /// indexed together, and the lookup assumes the thresholds ascend.
        /// </summary>
        [SerializeField] private Sprite[] facesSprites;
        [SerializeField] private float[] facesThresholds;
        [SerializeField] private float discontentAnimationDuration;
        /// <summary>
        /// Handle of the running value animation, kept so a new SetValue or OnDestroy can stop it
        /// before another starts.
        /// </summary>
        private Coroutine _discontentAnimationCoroutine;

        [SerializeField] private float thresholdsAnimationDuration;
        [SerializeField] private GameObject controllerThreshold;
        [SerializeField] private GameObject shopkeeperThreshold;
        private RectTransform _controllerThresholdRectTransform;
        private RectTransform _shopkeeperThresholdRectTransform;
        [SerializeField] private RectTransform fillRectTransform;

        /// <summary>
        /// Only read in OnEnable, so setting it does not hide a bar that is already active; it
        /// takes effect the next time the object is enabled.
        /// </summary>
        private bool _blockEnabling;

        public bool BlockEnabling
        {
            set { _blockEnabling = value; }
        }

        [SerializeField] private bool hasDinosaurThreshold;
        [SerializeField] private GameObject dinosaurThreshold;
        private RectTransform _dinosaurThresholdRectTransform;

        /// <summary>
        /// Setting true also shows the dinosaur marker; setting false only clears the flag and
        /// leaves the marker's active state as it was. The dinosaur RectTransform is fetched later
        /// by the threshold methods if Start skipped it.
        /// </summary>
        public bool HasDinosaurThreshold
        {
            set
            {
                hasDinosaurThreshold = value;
                ShowDinosaurThreshold();
            }
        }

        private void OnEnable()
        {
            // Turns the object straight back off, so any activation while blocked is undone at
            // once.
            if (_blockEnabling)
            {
                gameObject.SetActive(false);
            }
        }


        private void Start()
        {
            discontentSlider.value = 0;

            _controllerThresholdRectTransform = controllerThreshold.GetComponent<RectTransform>();
            _shopkeeperThresholdRectTransform = shopkeeperThreshold.GetComponent<RectTransform>();
            if (hasDinosaurThreshold)
                _dinosaurThresholdRectTransform = dinosaurThreshold.GetComponent<RectTransform>();
        }


        public void SetValue(float value)
        {
            // A bar that is itself inactive ignores the value completely, including the
            // achievement check.
            if (!gameObject.activeSelf) return;

            // Exact float comparison: only a value of precisely 1 triggers it, and this runs
            // before the hierarchy check below, so a bar under an inactive parent still reports
            // it.
            if (value == 1f)
                SteamManager.Instance.UnlockAchievement("ACH_MAX_DISCONTENT");

            // Cancelling first means two coroutines never write the slider at once; the new
            // animation starts from wherever the old one stopped.
            if (_discontentAnimationCoroutine != null)
                StopCoroutine(_discontentAnimationCoroutine);

            // StartCoroutine cannot run on an object inactive in the hierarchy, so the slider is
            // left where the stopped animation put it.
            if (!gameObject.activeInHierarchy)
                return;

            _discontentAnimationCoroutine = StartCoroutine(ChangeValueSmoothly(value));
        }

        /// <summary>
        /// Scans from the highest threshold down and shows the sprite of the first one the value
        /// has reached; e.g. thresholds {0, 0.3, 0.7} and value 0.5 skip index 2 and pick index 1.
        /// A value below every threshold leaves the current sprite unchanged.
        /// </summary>
        private void UpdateFaceImage(float sliderValue)
        {
            for (var i = facesThresholds.Length - 1; i >= 0; --i)
            {
                if (sliderValue < facesThresholds[i]) continue;
                discontentFace.sprite = facesSprites[i];
                return;
            }
        }

        public void HideShopkeeperThreshold()
        {
            shopkeeperThreshold.SetActive(false);
        }

        public void HideControllerThreshold()
        {
            controllerThreshold.SetActive(false);
        }


        public void ShowShopkeeperThreshold()
        {
            shopkeeperThreshold.SetActive(true);
        }

        public void ShowControllerThreshold()
        {
            controllerThreshold.SetActive(true);
        }

        public void ShowDinosaurThreshold()
        {
            if (hasDinosaurThreshold)
                dinosaurThreshold.SetActive(true);
        }

        public void HideDinosaurThreshold()
        {
		    if (hasDinosaurThreshold)
                dinosaurThreshold.SetActive(false);
        }

        /// <summary>
        /// Each marker's y is its value times the fill rect's height; e.g. height 200 and value 0.4
        /// put it at y = 80. Being an iterator, this does nothing unless run through
        /// StartCoroutine, and it first waits until the bar itself is active.
        /// </summary>
        public IEnumerator SetThresholdsVisual(float controllerThresholdValue, float shopkeeperThresholdValue, float dinosaurThresholdValue = -1, bool smoothly = true)
        {
            yield return new WaitUntil(() => gameObject.activeSelf);

            // This may run before Start has cached the references; if either one is missing, both
            // are fetched again.
            if (_controllerThresholdRectTransform == null || _shopkeeperThresholdRectTransform == null)
            {
                _controllerThresholdRectTransform = controllerThreshold.GetComponent<RectTransform>();
                _shopkeeperThresholdRectTransform = shopkeeperThreshold.GetComponent<RectTransform>();
            }

            if (hasDinosaurThreshold && _dinosaurThresholdRectTransform == null)
                _dinosaurThresholdRectTransform = dinosaurThreshold.GetComponent<RectTransform>();

            if (smoothly)
            {
                // The nested StartCoroutine needs the object active in the hierarchy, not just
                // itself, so this waits a second time.
                yield return new WaitUntil(() => gameObject.activeInHierarchy);
                // Without a dinosaur marker the value is replaced by -1, and SetThresholdsSmoothly
                // skips that marker because it checks the same flag.
                StartCoroutine(SetThresholdsSmoothly(controllerThresholdValue, shopkeeperThresholdValue, hasDinosaurThreshold ? dinosaurThresholdValue : -1));
            }
            else
            {
                // Assigning a Vector3 to the Vector2 anchoredPosition drops z; x is pinned to 0
                // and only y carries the threshold.
                _controllerThresholdRectTransform.anchoredPosition = new Vector3(0, controllerThresholdValue * fillRectTransform.rect.height, 0);
                _shopkeeperThresholdRectTransform.anchoredPosition = new Vector3(0, shopkeeperThresholdValue * fillRectTransform.rect.height, 0);

                if (hasDinosaurThreshold)
                    _dinosaurThresholdRectTransform.anchoredPosition = new Vector3(0, dinosaurThresholdValue * fillRectTransform.rect.height, 0);
            }
        }

        /// <summary>
        /// Moves only the dinosaur marker, with the same wait for the bar to be active and the same
        /// on-demand RectTransform lookup as SetThresholdsVisual.
        /// </summary>
        public IEnumerator SetDinosaurThresholdVisual(float dinosaurThresholdValue, bool smoothly = true)
        {
            yield return new WaitUntil(() => gameObject.activeSelf);
            if (_dinosaurThresholdRectTransform == null)
                _dinosaurThresholdRectTransform = dinosaurThreshold.GetComponent<RectTransform>();

            if (smoothly)
                StartCoroutine(SetDinosaurThresholdSmoothly(dinosaurThresholdValue));
            else
                _dinosaurThresholdRectTransform.anchoredPosition = new Vector3(0, dinosaurThresholdValue * fillRectTransform.rect.height, 0);
        }


        /// <summary>
        /// Start positions are captured once, while each target is recomputed from the fill height
        /// every frame, so a resize during the animation is followed. t runs from 0 toward 1 over
        /// thresholdsAnimationDuration.
        /// </summary>
        private IEnumerator SetThresholdsSmoothly(float controllerThresholdValue, float shopkeeperThresholdValue, float dinosaurThresholdValue = -1)
        {
            float startTime = Time.time;
            var startControllerPos = _controllerThresholdRectTransform.anchoredPosition;
            var startShopkeeperPos = _shopkeeperThresholdRectTransform.anchoredPosition;
            Vector3 startDinosaurPos = Vector3.zero;

		    if (hasDinosaurThreshold)
                startDinosaurPos = _dinosaurThresholdRectTransform.anchoredPosition;

            while (Time.time < startTime + thresholdsAnimationDuration)
            {
                float t = (Time.time - startTime) / thresholdsAnimationDuration;
                _controllerThresholdRectTransform.anchoredPosition = Vector3.Lerp(startControllerPos,
                    new Vector3(0, controllerThresholdValue * fillRectTransform.rect.height, 0), t);
                _shopkeeperThresholdRectTransform.anchoredPosition = Vector3.Lerp(startShopkeeperPos,
                    new Vector3(0, shopkeeperThresholdValue * fillRectTransform.rect.height, 0), t);
                
			    if (hasDinosaurThreshold)
                    _dinosaurThresholdRectTransform.anchoredPosition = Vector3.Lerp(startDinosaurPos, new Vector3(0, dinosaurThresholdValue * fillRectTransform.rect.height, 0), t);

                yield return null;
            }

            // The loop exits before t reaches 1, so this snap lands the markers exactly; with a
            // zero duration the loop is skipped and they jump here directly.
            _controllerThresholdRectTransform.anchoredPosition =
                new Vector3(0, controllerThresholdValue * fillRectTransform.rect.height, 0);
            _shopkeeperThresholdRectTransform.anchoredPosition =
                new Vector3(0, shopkeeperThresholdValue * fillRectTransform.rect.height, 0);

            if (hasDinosaurThreshold)
                _dinosaurThresholdRectTransform.anchoredPosition = new Vector3(0, dinosaurThresholdValue * fillRectTransform.rect.height, 0);
        }

        private IEnumerator SetDinosaurThresholdSmoothly(float dinosaurThresholdValue)
        {
            float startTime = Time.time;
            var startPos = _dinosaurThresholdRectTransform.anchoredPosition;

            while (Time.time < startTime + thresholdsAnimationDuration)
            {
                float t = (Time.time - startTime) / thresholdsAnimationDuration;
                _dinosaurThresholdRectTransform.anchoredPosition = Vector3.Lerp(startPos, new Vector3(0, dinosaurThresholdValue * fillRectTransform.rect.height, 0), t);
                yield return null;
            }

            _dinosaurThresholdRectTransform.anchoredPosition = new Vector3(0, dinosaurThresholdValue * fillRectTransform.rect.height, 0);
        }
    
        /// <summary>
        /// Lerps the slider from its current value to the target and refreshes the face every
        /// frame; e.g. 0.2 to 0.6 over 1 s gives 0.3 after 0.25 s. The closing assignment lands
        /// exactly on the target, since the loop stops before t reaches 1.
        /// </summary>
        private IEnumerator ChangeValueSmoothly(float targetValue)
        {
            float startTime = Time.time;
            float startValue = discontentSlider.value;

            while (Time.time < startTime + discontentAnimationDuration)
            {
                float t = (Time.time - startTime) / discontentAnimationDuration;
                discontentSlider.value = Mathf.Lerp(startValue, targetValue, t);

                UpdateFaceImage(discontentSlider.value);

                yield return null;
            }

            discontentSlider.value = targetValue;
            UpdateFaceImage(discontentSlider.value);
        }

        private void OnDestroy()
        {
            if (_discontentAnimationCoroutine != null)
                StopCoroutine(_discontentAnimationCoroutine);
        }
    }
}
