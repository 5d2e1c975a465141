/*
 * Drives a trailing bar that lags behind a health fill image. When the health fill drops below it,
 * a coroutine waits startShrinkDelay. It then eases the bar down to the health value along
 * shrinkingCurve over shrinkingDuration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public class ShrinkBar : MonoBehaviour
    {
        [SerializeField] private Image shrinkBarImage;
        [SerializeField] private Image healthBarFillImage;
        [SerializeField] private float startShrinkDelay;
        [SerializeField] private float shrinkingDuration;
        [SerializeField] private AnimationCurve shrinkingCurve;
        [SerializeField] [Range(0f, 1f)] private float stopShrinkingValue;
        private bool _isShrinking;

        private Coroutine _shrinkBarCoroutine;

        private void OnEnable()
        {
            // The bar starts full on every enable.
            shrinkBarImage.fillAmount = 1f;
        }

        private void Update()
        {
            // The _isShrinking guard stops a running shrink from being restarted each frame while
            // the bar is still above health.
            if (!_isShrinking && shrinkBarImage.fillAmount > healthBarFillImage.fillAmount)
            {
                if (_shrinkBarCoroutine != null)
                {
                    StopCoroutine(_shrinkBarCoroutine);
                }

                _shrinkBarCoroutine = StartCoroutine(ShrinkBarCoroutine());
            }
        }

        private IEnumerator ShrinkBarCoroutine()
        {
            _isShrinking = true;
            yield return new WaitForSeconds(startShrinkDelay);

            var startTime = Time.time;
            var startFill = shrinkBarImage.fillAmount;
            while (Time.time < startTime + shrinkingDuration)
            {
                // Check elapsed time.
                var ratio = (Time.time - startTime) / shrinkingDuration;
                ratio = shrinkingCurve.Evaluate(ratio);
                // The target is re-read every frame, so the bar follows any further damage taken
                // during the shrink.
                shrinkBarImage.fillAmount = Mathf.Lerp(startFill, healthBarFillImage.fillAmount, ratio);
                yield return null;
            }
            
            // The bar snaps to the exact health value here, because the last frame's ratio stays
            // below 1.
            _isShrinking = false;
            shrinkBarImage.fillAmount = healthBarFillImage.fillAmount;
        }

        private void OnDisable()
        {
            // Stopping the coroutine skips its own reset, so the flag is cleared here to let a
            // later enable shrink again.
            _isShrinking = false;
            if (_shrinkBarCoroutine != null)
            {
                StopCoroutine(_shrinkBarCoroutine);
            }
        }
    }
}
