/*
 * Shows a localized money message that disappears after a set time and then destroys itself.
 * Update measures the time since the message appeared. Once disappearTime passes, it starts
 * PlayDisappearAnimation, which sets the Animator's Disappear flag. When that flag later reads
 * false, the object is destroyed and OnDisappear fires. Callers set the localized string, the
 * colour and whether the text holds format placeholders, then fill those placeholders with
 * PutNumbersIntoDescriptionTMP. The first numbers are cached so that OnEnable can fill them again.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Money
{
    public class MoneyActionDescription : MonoBehaviour
    {
        [SerializeField] private TMP_Text descriptionTMP;
        [SerializeField] private LocalizeStringEvent descriptionLocalizeEvent;
        [SerializeField] private float disappearTime;
        /// <summary>
        /// Moment the countdown is measured from; OnEnable moves it forward by the time spent
        /// disabled.
        /// </summary>
        private float _appearTime;
        private float _disableTime;
        [SerializeField] private Animator animator;
        private bool _isDisappearing;
        
        private bool _withNumbers;
        public bool WithNumbers => _withNumbers;
        
        /// <summary>
        /// Holds the first non-empty numbers passed in; a call with no numbers reuses them.
        /// </summary>
        private string[] cachedNumbers;

        public event Action OnDisappear;
            
        void Start()
        {
            _appearTime = Time.time;
        }

        void Update()
        {
            if (!_isDisappearing && Time.time - _appearTime > disappearTime)
            {
                StartCoroutine(PlayDisappearAnimation());
            }

            // This class only ever sets the Disappear flag to true, so reading false while
            // disappearing means it was cleared elsewhere, which is taken as the end of the
            // animation.
            if (_isDisappearing && !animator.GetBool("Disappear"))
            {
                _isDisappearing = false;
                StartCoroutine(PlayDisappearAnimation());
                Disappear();
            }
        }

        public void Disappear()
        {
            // Destroy takes effect at the end of the frame, so the event below still fires while
            // this object exists.
            Destroy(gameObject);
            OnDisappear?.Invoke();
        }
        
        public void SetLocalizedString(UnityEngine.Localization.LocalizedString localizedString)
        {
            descriptionLocalizeEvent.StringReference = localizedString;
        }
        
        public void SetColor(Color color)
        {
            descriptionTMP.color = color;
        }

        public void SetWithNumbers(bool withNumbers)
        {
            _withNumbers = withNumbers;
        }

        public void PutNumbersIntoDescriptionTMP(string[] numbers = null, bool withDelay = false)
        {
            if (numbers == null)
            {
                // With no argument, the cached numbers from an earlier call are used.
                numbers = cachedNumbers;
            }

            if (numbers.Length == 0)
            {
                return;
            }
            
            if (withDelay)
            {
                StartCoroutine(PutNumbersIntoDescriptionTMPWithDelay(descriptionTMP, numbers));
            }
            
            // The current text is the format string, so "Paid {0}" with ["5"] becomes "Paid 5";
            // afterwards no placeholder is left, so repeating the call changes nothing until the
            // text is replaced.
            descriptionTMP.text = string.Format(descriptionTMP.text, numbers);

            if (cachedNumbers == null)
            {
                cachedNumbers = numbers;
            }
        }

        private IEnumerator PutNumbersIntoDescriptionTMPWithDelay(TMP_Text descriptionTMP, string[] numbers)
        {
            // WaitForSeconds(0) resumes on a later frame, so whatever text is present then is
            // formatted a second time.
            yield return new WaitForSeconds(0);
            descriptionTMP.text = string.Format(descriptionTMP.text, numbers);
        }

        public IEnumerator PlayDisappearAnimation()
        {
            if (_isDisappearing)
                yield break;
            // The Disappear flag is set only once the object is active in the hierarchy.
            yield return new WaitUntil(() => gameObject.activeInHierarchy);
            _isDisappearing = true;
            animator.SetBool("Disappear", true);
        }

        void OnDisable()
        {
            _disableTime = Time.time;
        }

        void OnEnable()
        {
            // Removes the disabled span from the countdown: appearing at 10, disabled at 13 and
            // enabled at 20 gives 20 - (13 - 10) = 17, so 3 seconds already count as elapsed.
            _appearTime = Time.time - (_disableTime - _appearTime);
            if (_withNumbers)
            {
                PutNumbersIntoDescriptionTMP(withDelay: true);
            }
        }
    }
}
