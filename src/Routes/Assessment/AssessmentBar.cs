/*
 * Shows a score on a slider as a letter grade from F through E, D, C, B and A up to S, using
 * cut-off scores supplied by InitializeThresholds. SetValue either eases the slider toward a
 * target over time through a coroutine or jumps there at once. Both paths re-grade the value,
 * which swaps the grade sprite and bounces animators when the grade changes, then store the filled
 * fraction and raise OnValueSet. Start hooks OnValueSet to light the halo of the reached grade. On
 * a final bar the grade markers are also placed along the fill, and reaching a grade lifts the
 * lock look from its reward icon. OnDisable snaps to the last requested target so an interrupted
 * fill still ends in its final state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hub.Puttables;
using UnityEngine;
using UnityEngine.UI;

namespace Routes.Assessment
{
    public class AssessmentBar : MonoBehaviour
    {
        [SerializeField] private PuttablesManagerSocket puttablesManagerSocket;
        [SerializeField] private Slider assessmentSlider;
        /// <summary>
        /// Length of the smooth fill in seconds of Time.time; with zero the fill loop never runs
        /// and the coroutine jumps straight to the target.
        /// </summary>
        [SerializeField] private float assessmentAnimationDuration;
        /// <summary>
        /// Only a final bar positions the grade markers and animates or unlocks the per-grade
        /// reward icons while the value changes.
        /// </summary>
        [SerializeField] private bool isFinalBar;
        /// <summary>
        /// Maps elapsed fraction 0..1 to the interpolation factor passed to Mathf.Lerp, which
        /// clamps it, so curve values outside 0..1 act as 0 or 1.
        /// </summary>
        [SerializeField] private AnimationCurve fillingCurve;

        /// <summary>
        /// Cut-off scores are tested from A downward, so they need to rise from E to A and stay at
        /// or below the slider maximum for each grade to be reachable.
        /// </summary>
        private float _eThresholdValue;
        [SerializeField] private Sprite eNoteSprite;
        [SerializeField] private RectTransform eThresholdRectTransform;
        [SerializeField] private Animator eThresholdNoteAnimator;
        [SerializeField] private Animator eThresholdIconAnimator;
        [SerializeField] private Image ePuttableIconImage;
        [SerializeField] private GameObject ePuttableLockIcon;
        [SerializeField] private Image ePuttableIconBackground;
        [SerializeField] private Image ePuttableTypeIcon;
        [SerializeField] private Image ePuttableCrownIcon;
        [SerializeField] private GameObject eHalo;

        private float _dThresholdValue;
        [SerializeField] private Sprite dNoteSprite;
        [SerializeField] private RectTransform dThresholdRectTransform;
        [SerializeField] private Animator dThresholdNoteAnimator;
        [SerializeField] private Animator dThresholdIconAnimator;
        [SerializeField] private Image dPuttableIconImage;
        [SerializeField] private GameObject dPuttableLockIcon;
        [SerializeField] private Image dPuttableIconBackground;
        [SerializeField] private Image dPuttableTypeIcon;
        [SerializeField] private Image dPuttableCrownIcon;
        [SerializeField] private GameObject dHalo;

        private float _cThresholdValue;
        [SerializeField] private Sprite cNoteSprite;
        [SerializeField] private RectTransform cThresholdRectTransform;
        [SerializeField] private Animator cThresholdNoteAnimator;
        [SerializeField] private Animator cThresholdIconAnimator;
        [SerializeField] private Image cPuttableIconImage;
        [SerializeField] private GameObject cPuttableLockIcon;
        [SerializeField] private Image cPuttableIconBackground;
        [SerializeField] private Image cPuttableTypeIcon;
        [SerializeField] private Image cPuttableCrownIcon;
        [SerializeField] private GameObject cHalo;

        private float _bThresholdValue;
        [SerializeField] private Sprite bNoteSprite;
        [SerializeField] private RectTransform bThresholdRectTransform;
        [SerializeField] private Animator bThresholdNoteAnimator;
        [SerializeField] private Animator bThresholdIconAnimator;
        [SerializeField] private Image bPuttableIconImage;
        [SerializeField] private GameObject bPuttableLockIcon;
        [SerializeField] private Image bPuttableIconBackground;
        [SerializeField] private Image bPuttableTypeIcon;
        [SerializeField] private Image bPuttableCrownIcon;
        [SerializeField] private GameObject bHalo;

        private float _aThresholdValue;
        [SerializeField] private Sprite aNoteSprite;
        [SerializeField] private RectTransform aThresholdRectTransform;
        [SerializeField] private Animator aThresholdNoteAnimator;
        [SerializeField] private Animator aThresholdIconAnimator;
        [SerializeField] private Image aPuttableIconImage;
        [SerializeField] private GameObject aPuttableLockIcon;
        [SerializeField] private Image aPuttableIconBackground;
        [SerializeField] private Image aPuttableTypeIcon;
        [SerializeField] private Image aPuttableCrownIcon;
        [SerializeField] private GameObject aHalo;

        /// <summary>
        /// F has no threshold or reward slot; this sprite shows both at exactly zero and below the
        /// E cut-off.
        /// </summary>
        [SerializeField] private Sprite fNoteSprite;
        /// <summary>
        /// S has no threshold field or marker; it is reached only when the value equals the slider
        /// maximum exactly.
        /// </summary>
        [SerializeField] private Sprite sNoteSprite;
        [SerializeField] private Animator sThresholdNoteAnimator;
        [SerializeField] private Animator sThresholdIconAnimator;
        [SerializeField] private Image sPuttableIconImage;
        [SerializeField] private GameObject sPuttableLockIcon;
        [SerializeField] private Image sPuttableIconBackground;
        [SerializeField] private Image sPuttableTypeIcon;
        [SerializeField] private Image sPuttableCrownIcon;
        [SerializeField] private GameObject sHalo;
    
        [SerializeField] private RectTransform highscoreThresholdRectTransform;
        [SerializeField] private RectTransform fillRectTransform;

        [SerializeField] private Image noteImage;
        [SerializeField] private Animator noteAnimator;

        /// <summary>
        /// Last requested value, which OnDisable restores; it is set when a fill starts, not when
        /// it ends.
        /// </summary>
        private float _currentTargetValue;
        /// <summary>
        /// Starts at 'F' so that settling on F for the first time triggers no bounce; it carries
        /// over between SetValue calls.
        /// </summary>
        private char _oldNote = 'F';

        /// <summary>
        /// Fraction of the maximum at the last settled value; a fill with fromCurrentPercentage
        /// starts from it, e.g. 0.5 with a new maximum of 200 starts at 100.
        /// </summary>
        private float _currentPercentage;
    
        [SerializeField] private Sprite puttableDecorationBackground;
        /// <summary>
        /// SetNotesPuttables puts these on the slot background and type icon of puttables the
        /// manager reports as upgrades.
        /// </summary>
        [SerializeField] private Sprite puttableUpgradeBackground;
        [SerializeField] private Sprite puttableDecorationIcon;
        [SerializeField] private Sprite puttableUpgradeIcon;

        /// <summary>
        /// Raised once each value settles: at the end of a smooth fill, after an instant set and in
        /// OnDisable.
        /// </summary>
        public event Action OnValueSet;
        
        private void Start()
        {
            // The halo reads the slider when the event fires, which is always after the slider
            // holds its final value.
            OnValueSet += () => TurnOnHalo(assessmentSlider.value);
        }

        /// <summary>
        /// Sets the slider maximum and stores the cut-offs; call it before SetValue or
        /// SetHighscoreThreshold, since both read maxValue and the cut-offs otherwise stay 0.
        /// </summary>
        public void InitializeThresholds(float maxScore, float eThresholdValue,
            float dThresholdValue, float cThresholdValue,
            float bThresholdValue, float aThresholdValue)
        {
            assessmentSlider.maxValue = maxScore;
            _eThresholdValue = eThresholdValue;
            _dThresholdValue = dThresholdValue;
            _cThresholdValue = cThresholdValue;
            _bThresholdValue = bThresholdValue;
            _aThresholdValue = aThresholdValue;
            
            if (isFinalBar)
            {
                // Marker x is the cut-off's share of the maximum times the fill width, e.g. 600 of
                // 1000 on a 500-wide fill gives 300.
                eThresholdRectTransform.anchoredPosition = new Vector3(eThresholdValue / maxScore * fillRectTransform.rect.width, 0);
                dThresholdRectTransform.anchoredPosition = new Vector3(dThresholdValue / maxScore * fillRectTransform.rect.width, 0);
                cThresholdRectTransform.anchoredPosition = new Vector3(cThresholdValue / maxScore * fillRectTransform.rect.width, 0);
                bThresholdRectTransform.anchoredPosition = new Vector3(bThresholdValue / maxScore * fillRectTransform.rect.width, 0);
                aThresholdRectTransform.anchoredPosition = new Vector3(aThresholdValue / maxScore * fillRectTransform.rect.width, 0);
            }
        }

        /// <summary>
        /// Picks the highest grade whose cut-off the value reaches, e.g. with E=100, D=200, C=300,
        /// B=400, A=500 and maximum 600: 450 gives B, 600 gives S, 50 gives F.
        /// </summary>
        private void UpdateNoteImage(float value)
        {
            // Only a final-bar branch replaces these; they are triggered only when isFinalBar is
            // set.
            Animator noteAnimatorToUse = sThresholdNoteAnimator;
            Animator iconAnimatorToUse = sThresholdIconAnimator;

            char newNote = 'F';
            
            // Zero is tested first so an empty bar shows F even when the E cut-off is 0.
            if (value == 0)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = fNoteSprite;
                }
            }
            else if (value == assessmentSlider.maxValue)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = sNoteSprite;
                }

                // Exact equality works at the end of a smooth fill because the coroutine assigns
                // the target itself as the last step.
                newNote = 'S';
                if (isFinalBar)
                {
                    noteAnimatorToUse = sThresholdNoteAnimator;

                    // Clearing the material, whitening the icon and hiding the lock gives the same
                    // look SetNotesPuttables uses for unlocked puttables. An instant set touches
                    // only the reached grade, while a smooth fill passes through each lower grade
                    // frame by frame.
                    if (sPuttableIconImage != null)
                    {
                        iconAnimatorToUse = sThresholdIconAnimator;
                        sPuttableIconImage.material = null;
                        sPuttableIconImage.color = Color.white;
                        // The lock object is used without a check, so it must be assigned wherever
                        // the icon image is.
                        sPuttableLockIcon.SetActive(false);
                    }
                }
            }
            else if (value >= _aThresholdValue)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = aNoteSprite;
                }

                newNote = 'A';
                if (isFinalBar)
                {
                    noteAnimatorToUse = aThresholdNoteAnimator;

                    if (aPuttableIconImage != null)
                    {
                        iconAnimatorToUse = aThresholdIconAnimator;
                        aPuttableIconImage.material = null;
                        aPuttableIconImage.color = Color.white;
                        aPuttableLockIcon.SetActive(false);
                    }
                }
            }
            else if (value >= _bThresholdValue)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = bNoteSprite;
                }

                newNote = 'B';
                if (isFinalBar)
                {
                    noteAnimatorToUse = bThresholdNoteAnimator;

                    if (bPuttableIconImage != null)
                    {
                        iconAnimatorToUse = bThresholdIconAnimator;
                        bPuttableIconImage.material = null;
                        bPuttableIconImage.color = Color.white;
                        bPuttableLockIcon.SetActive(false);
                    }
                }
            }
            else if (value >= _cThresholdValue)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = cNoteSprite;
                }

                newNote = 'C';
                if (isFinalBar)
                {
                    noteAnimatorToUse = cThresholdNoteAnimator;

                    if (cPuttableIconImage != null)
                    {
                        iconAnimatorToUse = cThresholdIconAnimator;
                        cPuttableIconImage.material = null;
                        cPuttableIconImage.color = Color.white;
                        cPuttableLockIcon.SetActive(false);
                    }
                }
            }
            else if (value >= _dThresholdValue)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = dNoteSprite;
                }

                newNote = 'D';
                if (isFinalBar)
                {
                    noteAnimatorToUse = dThresholdNoteAnimator;

                    if (dPuttableIconImage != null)
                    {
                        iconAnimatorToUse = dThresholdIconAnimator;
                        dPuttableIconImage.material = null;
                        dPuttableIconImage.color = Color.white;
                        dPuttableLockIcon.SetActive(false);
                    }
                }
            }
            else if (value >= _eThresholdValue)
            {
                if (noteImage != null)
                {
                    noteImage.sprite = eNoteSprite;
                }

                newNote = 'E';
                if (isFinalBar)
                {
                    noteAnimatorToUse = eThresholdNoteAnimator;

                    if (ePuttableIconImage != null)
                    {
                        iconAnimatorToUse = eThresholdIconAnimator;
                        ePuttableIconImage.material = null;
                        ePuttableIconImage.color = Color.white;
                        ePuttableLockIcon.SetActive(false);
                    }
                }
            }
            else
            {
                if (noteImage != null)
                {
                    noteImage.sprite = fNoteSprite;
                }
                
                // Any positive value below the E cut-off lands here.
                newNote = 'F';
            }

            // Comparing with the stored grade makes the per-frame calls of a smooth fill bounce
            // once per grade crossing instead of every frame.
            if (newNote != _oldNote)
            {
                _oldNote = newNote;

                if (noteAnimator != null)
                {
                    noteAnimator.SetTrigger("Bounce");
                }

                if (isFinalBar)
                {
                    // The marker animator is used unchecked on the final bar, unlike the optional
                    // icon animator below.
                    noteAnimatorToUse.SetTrigger("Bounce");
                    
                    if (iconAnimatorToUse != null)
                    {
                        iconAnimatorToUse.SetTrigger("Bounce");
                    }
                }
            }
        }

        /// <summary>
        /// Fills from a start value to the target with Time.time, so it follows the time scale.
        /// </summary>
        private IEnumerator ChangeValueSmoothly(float targetValue, bool fromCurrentPercentage)
        {
            yield return new WaitUntil(() => gameObject.activeSelf);

            // Storing the target before animating lets OnDisable finish this fill if the object is
            // turned off partway.
            _currentTargetValue = targetValue;
            
            float startTime = Time.time;
            // The stored fraction lets a bar resume from the same visual share after its maximum
            // changes; otherwise it continues from the slider's current value.
            float startValue = fromCurrentPercentage
                ? _currentPercentage * assessmentSlider.maxValue
                : assessmentSlider.value;

            while (Time.time < startTime + assessmentAnimationDuration)
            {
                float elapsedTime = Time.time - startTime;
                float percentage = elapsedTime / assessmentAnimationDuration;
                
                // Each frame the grade is re-evaluated, which drives the bounces and final-bar
                // unlocks as thresholds are crossed.
                assessmentSlider.value = Mathf.Lerp(startValue, targetValue, fillingCurve.Evaluate(percentage));
                UpdateNoteImage(assessmentSlider.value);
                yield return null;
            }

            // The last loop frame ends short of 1, so the exact target is assigned here.
            assessmentSlider.value = targetValue;
            UpdateNoteImage(assessmentSlider.value);
            // With a maximum of 0 this division yields a non-finite fraction.
            _currentPercentage = targetValue / assessmentSlider.maxValue;

            OnValueSet?.Invoke();
        }

        /// <summary>
        /// Returns without storing anything while the object is inactive, so such a call is lost
        /// and OnDisable keeps the previous target.
        /// </summary>
        public void SetValue(float value, bool fromCurrentPercentage = false, bool smoothly = true)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            
            if (smoothly)
            {
                // Each smooth call starts its own coroutine.
                StartCoroutine(ChangeValueSmoothly(value, fromCurrentPercentage));
            }
            else
            {
                // The instant path bypasses the coroutine, so the target is stored here for a later
                // OnDisable.
                _currentTargetValue = value;
                assessmentSlider.value = value;
                UpdateNoteImage(value);
                _currentPercentage = value / assessmentSlider.maxValue;
                OnValueSet?.Invoke();
            }
        }

        /// <summary>
        /// Needs entries keyed "E", "D", "C", "B", "A" and "S"; the Dictionary indexer throws
        /// KeyNotFoundException for a missing one.
        /// </summary>
        public void SetNotesPuttables(Dictionary<string, PuttableData> notesPuttables)
        {
            ePuttableIconImage.sprite = notesPuttables["E"].PuttableIcon;
            dPuttableIconImage.sprite = notesPuttables["D"].PuttableIcon;
            cPuttableIconImage.sprite = notesPuttables["C"].PuttableIcon;
            bPuttableIconImage.sprite = notesPuttables["B"].PuttableIcon;
            aPuttableIconImage.sprite = notesPuttables["A"].PuttableIcon;
            sPuttableIconImage.sprite = notesPuttables["S"].PuttableIcon;

            // Only unlocked slots are changed; locked ones keep whatever look they already have,
            // since nothing here restores it.
            if (puttablesManagerSocket.Instance.IsPuttableUnlocked(notesPuttables["E"].Id))
            {
                ePuttableIconImage.material = null;
                ePuttableIconImage.color = Color.white;
                ePuttableLockIcon.SetActive(false);
            }
            
            if (puttablesManagerSocket.Instance.IsPuttableUnlocked(notesPuttables["D"].Id))
            {
                dPuttableIconImage.material = null;
                dPuttableIconImage.color = Color.white;
                dPuttableLockIcon.SetActive(false);
            }
            
            if (puttablesManagerSocket.Instance.IsPuttableUnlocked(notesPuttables["C"].Id))
            {
                cPuttableIconImage.material = null;
                cPuttableIconImage.color = Color.white;
                cPuttableLockIcon.SetActive(false);
            }
            
            if (puttablesManagerSocket.Instance.IsPuttableUnlocked(notesPuttables["B"].Id))
            {
                bPuttableIconImage.material = null;
                bPuttableIconImage.color = Color.white;
                bPuttableLockIcon.SetActive(false);
            }
            
            if (puttablesManagerSocket.Instance.IsPuttableUnlocked(notesPuttables["A"].Id))
            {
                aPuttableIconImage.material = null;
                aPuttableIconImage.color = Color.white;
                aPuttableLockIcon.SetActive(false);
            }
            
            if (puttablesManagerSocket.Instance.IsPuttableUnlocked(notesPuttables["S"].Id))
            {
                sPuttableIconImage.material = null;
                sPuttableIconImage.color = Color.white;
                sPuttableLockIcon.SetActive(false);
            }

            // Slots that are not upgrades keep their current background and type sprites.
            if (puttablesManagerSocket.Instance.IsPuttableUpgrade(notesPuttables["E"].Id))
            {
                ePuttableIconBackground.sprite = puttableUpgradeBackground;
                ePuttableTypeIcon.sprite = puttableUpgradeIcon;
            }
            if (puttablesManagerSocket.Instance.IsPuttableUpgrade(notesPuttables["D"].Id))
            {
                dPuttableIconBackground.sprite = puttableUpgradeBackground;
                dPuttableTypeIcon.sprite = puttableUpgradeIcon;
            }
            if (puttablesManagerSocket.Instance.IsPuttableUpgrade(notesPuttables["C"].Id))
            {
                cPuttableIconBackground.sprite = puttableUpgradeBackground;
                cPuttableTypeIcon.sprite = puttableUpgradeIcon;
            }
            if (puttablesManagerSocket.Instance.IsPuttableUpgrade(notesPuttables["B"].Id))
            {
                bPuttableIconBackground.sprite = puttableUpgradeBackground;
                bPuttableTypeIcon.sprite = puttableUpgradeIcon;
            }
            if (puttablesManagerSocket.Instance.IsPuttableUpgrade(notesPuttables["A"].Id))
            {
                aPuttableIconBackground.sprite = puttableUpgradeBackground;
                aPuttableTypeIcon.sprite = puttableUpgradeIcon;
            }
            if (puttablesManagerSocket.Instance.IsPuttableUpgrade(notesPuttables["S"].Id))
            {
                sPuttableIconBackground.sprite = puttableUpgradeBackground;
                sPuttableTypeIcon.sprite = puttableUpgradeIcon;
            }
        }

        /// <summary>
        /// Shows the best-score marker at the score's share of the fill width and keeps its y, e.g.
        /// 750 of 1000 on a 400-wide fill gives x 300.
        /// </summary>
        public void SetHighscoreThreshold(float value)
        {
            highscoreThresholdRectTransform.gameObject.SetActive(true);
            highscoreThresholdRectTransform.anchoredPosition = new Vector3(value / assessmentSlider.maxValue *
                                                                           fillRectTransform.rect.width,
                highscoreThresholdRectTransform.anchoredPosition.y);
        }

        /// <summary>
        /// Only turns a crown on and never off; 'F' or any other char leaves every crown as it is.
        /// </summary>
        public void SetHighscoreNote(char note)
        {
            if (note == 'S')
            {
                sPuttableCrownIcon.gameObject.SetActive(true);
            }
            else if (note == 'A')
            {
                aPuttableCrownIcon.gameObject.SetActive(true);
            }
            else if (note == 'B')
            {
                bPuttableCrownIcon.gameObject.SetActive(true);
            }
            else if (note == 'C')
            {
                cPuttableCrownIcon.gameObject.SetActive(true);
            }
            else if (note == 'D')
            {
                dPuttableCrownIcon.gameObject.SetActive(true);
            }
            else if (note == 'E')
            {
                ePuttableCrownIcon.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Uses the same top-down cut-off order as UpdateNoteImage, but halos are only switched on,
        /// so a lower later value leaves higher halos lit.
        /// </summary>
        private void TurnOnHalo(float value)
        {
            // A missing S halo disables the whole halo set; the other halos are used without
            // checks.
            if (sHalo == null)
            {
                return;
            }
            
            if (value == assessmentSlider.maxValue)
            {
                sHalo.SetActive(true);
            }
            else if (value >= _aThresholdValue)
            {
                aHalo.SetActive(true);
            }
            else if (value >= _bThresholdValue)
            {
                bHalo.SetActive(true);
            }
            else if (value >= _cThresholdValue)
            {
                cHalo.SetActive(true);
            }
            else if (value >= _dThresholdValue)
            {
                dHalo.SetActive(true);
            }
            else if (value >= _eThresholdValue)
            {
                eHalo.SetActive(true);
            }
        }

        /// <summary>
        /// Disabling the object stops its coroutines, so this writes the stored target, grade and
        /// fraction and raises OnValueSet as a finished fill would.
        /// </summary>
        private void OnDisable()
        {
            assessmentSlider.value = _currentTargetValue;
            UpdateNoteImage(assessmentSlider.value);
            _currentPercentage = _currentTargetValue / assessmentSlider.maxValue;
            OnValueSet?.Invoke();
        }
    }
}
