/*
 * Animates the player's hands during a fight by swapping hand sprites and appear triggers for each
 * action type. It keeps the hands swaying around their start position and plays flash and
 * camera-shake feedback on blocks and hits. The OnImpact, OnActionEnd, OnAttackApproaching and
 * ResetIsSuccessful methods forward their calls as C# events. The blocked and hit flashes share
 * one charge material and one _flashCoroutine slot, so a newer flash replaces an older one, and
 * only the coroutine that still owns the slot restores the materials and sway speed. OnDisable
 * resets all of this.
 */
using System;
using System.Collections;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Fight
{
    public class FightAnimations : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        public FightActionType CurrentFightActionType => _currentFightActionType;
        [SerializeField] private float punchTime;
        [SerializeField] private Image handLeft;
        [SerializeField] private Image handRight;
        public event Action<bool> OnAnimationImpact;
        public event Action OnActionAnimationEnd;
        public event Action<bool> OnAttackAnimationApproaching;
        public event Action OnResetIsSuccessful
            ;
    
        /// <summary>
        /// Table that maps each action type to its hand sprites and appear trigger;
        /// ChangeActionType looks up both the current type and the new type in it.
        /// </summary>
        [SerializeField] private FightAction[] fightActions;
    
        private FightActionType _currentFightActionType;

        #region Sway Settings

        [Header("Sway Settings")]
        private Vector3 _initialPos;
        [SerializeField] private float swayAmount;
        [SerializeField] private float defaultSwaySmoothTime;
        /// <summary>
        /// Sway smoothing time in use; the blocked and hit animations replace it for their duration
        /// and restore defaultSwaySmoothTime when they finish.
        /// </summary>
        private float _swaySmoothTime;
        [SerializeField] private float updateSwayPosDistance;
        private Vector3 _swayTargetPos;
        /// <summary>
        /// Set on every enable so the first ChangeActionType afterwards replays the appear trigger
        /// even if the type is unchanged.
        /// </summary>
        private bool _initialAppear;

        #endregion

        #region flash settings

        [SerializeField] private Color defaultFlashColor;
        [SerializeField] private Material chargeMaterial;
        
        #endregion

        #region Blocked Settings
        [Header("Blocked Settings")]
        [SerializeField] private float blockedFlashSpeed;
        [SerializeField] private float blockedAnimationDuration;
        [SerializeField] private float blockedSwaySmoothTime;

        [SerializeField] private CameraShakeEventArgs blockedCameraShakeArgs;
        public CameraShakeEvent OnBlockedShake;

        #endregion

        #region Damaged Settings
        [Header("Damaged Settings")]

        [SerializeField] private Image damagedImage;
        [SerializeField] private float damagedOpacity;
        [SerializeField] private float damagedToTargetDuration;
        [SerializeField] private float damagedToOriginalDuration;
        [SerializeField] private float damagedFlashSpeed;
        [SerializeField] private Color damagedFlashColor;
        [SerializeField] private float damagedAnimationDuration;
        [SerializeField] private float damagedSwaySmoothTime;

        [SerializeField] private CameraShakeEventArgs getHitCameraShakeArgs;
        public CameraShakeEvent OnGetHitShake;

        #endregion

        #region Impact Settings

        [SerializeField] private CameraShakeEventArgs impactCameraShakeArgs;
        public CameraShakeEvent OnImpactShake;

        #endregion

        /// <summary>
        /// The single flash allowed to drive the charge material; the blocked and hit coroutines
        /// compare against it to tell whether a later flash has taken over.
        /// </summary>
        private Coroutine _flashCoroutine = null;
        private float _flashTimer = 0f;

        private void Start()
        {
            _swaySmoothTime = defaultSwaySmoothTime;
            // OnEnable runs before Start on first activation, so the target picked there uses a
            // zero _initialPos; this line replaces it with one based on the real start position.
            _initialPos = transform.localPosition;
            _swayTargetPos = _initialPos + new Vector3(UnityEngine.Random.Range(-swayAmount, swayAmount), UnityEngine.Random.Range(-swayAmount, swayAmount));
        }

        private void OnEnable()
        {
            _swaySmoothTime = defaultSwaySmoothTime;
            _swayTargetPos = _initialPos + new Vector3(UnityEngine.Random.Range(-swayAmount, swayAmount), UnityEngine.Random.Range(-swayAmount, swayAmount));
            _initialAppear = true;
        }
    
        private void Update()
        {
            RandomlySway();
        }

        public void ChangeActionType(FightActionType fightActionType)
        {
            if (fightActionType == _currentFightActionType && !_initialAppear) return;
            if (_initialAppear) _initialAppear = false;
        
            // Resets the previous type's appear trigger so a pending, unconsumed trigger cannot
            // fire after the switch.
            var lastFightAction = fightActions.FirstOrDefault(x => x.fightActionType == _currentFightActionType);
            animator.ResetTrigger(lastFightAction.animatorAppearTrigger);

            _currentFightActionType = fightActionType;
        
            var fightAction = fightActions.FirstOrDefault(x => x.fightActionType == fightActionType);
        
            handLeft.sprite = fightAction.leftSprite;
            handRight.sprite = fightAction.rightSprite;
        
            handRight.SetNativeSize();
            handLeft.SetNativeSize();
        
            animator.SetTrigger(fightAction.animatorAppearTrigger);
        }

        private void RandomlySway()
        {
            // Once within updateSwayPosDistance of the target, a new target is drawn inside a
            // square of ±swayAmount around _initialPos; e.g. swayAmount 5 puts x and y each within
            // 5 of the start, while z keeps the start value.
            if (Vector2.Distance(transform.localPosition, _swayTargetPos) < updateSwayPosDistance)
            {
                _swayTargetPos = _initialPos + new Vector3(UnityEngine.Random.Range(-swayAmount, swayAmount), UnityEngine.Random.Range(-swayAmount, swayAmount));
            }
            Vector3 velocity = Vector3.zero;
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, _swayTargetPos, ref velocity, _swaySmoothTime);
        }

        /// <summary>
        /// 1 means left and any other value means right.
        /// </summary>
        public void OnImpact(int isLeft)
        {
            OnImpactShake?.Invoke(impactCameraShakeArgs);
            OnAnimationImpact?.Invoke(isLeft == 1);
        }

        public void OnActionEnd()
        {
            // Switching to Default before raising the event means listeners already see
            // CurrentFightActionType as Default.
            ChangeActionType(FightActionType.Default);
            OnActionAnimationEnd?.Invoke();
        }

        public void OnAttackApproaching(int isLeft)
        {
            OnAttackAnimationApproaching?.Invoke((isLeft == 1));
        }

        public void ResetIsSuccessful()
        {
            OnResetIsSuccessful?.Invoke();
        }

        /// <summary>
        /// Advances by flashSpeed per second and ping-pongs _FlashValue between 0 and 1; e.g. speed
        /// 4 gives a full 0→1→0 cycle every 0.5 s. It loops until the caller's endCondition turns
        /// true and leaves the last value in place.
        /// </summary>
        private IEnumerator PlayFlashAnimation(float flashSpeed, Func<bool> endCondition = null)
        {
            _flashTimer = 0f;

            while (!endCondition())
            {
                _flashTimer += flashSpeed * Time.deltaTime;
                float value = Mathf.PingPong(_flashTimer, 1f);
                chargeMaterial.SetFloat("_FlashValue", value);
                yield return null;
            }
        }

        public IEnumerator PlayBlockedAnimation()
        {
            OnBlockedShake?.Invoke(blockedCameraShakeArgs);

            if (_flashCoroutine != null) StopCoroutine(_flashCoroutine);

            // Image.material returns the assigned chargeMaterial, so the colour and flash values
            // set below change that one shared material for both hands.
            handLeft.material = chargeMaterial;
            handRight.material = chargeMaterial;
            handRight.material.SetColor("_FlashColor", defaultFlashColor);
            handLeft.material.SetColor("_FlashColor", defaultFlashColor);
            _swaySmoothTime = blockedSwaySmoothTime;

            var currentTime = Time.time;
        
            // Captures the start time; e.g. a start at 10 s with a duration of 0.5 s ends at 10.5
            // s. The same predicate stops both the flash loop and the wait below.
            Func<bool> endCondition = () => Time.time >= currentTime + blockedAnimationDuration;

            _flashCoroutine = StartCoroutine(PlayFlashAnimation(blockedFlashSpeed, endCondition));
            var flashCoroutine = _flashCoroutine;

            yield return new WaitUntil(endCondition);
            // If a later block or hit replaced _flashCoroutine during the wait, that newer
            // animation owns the material and sway, so this one exits without resetting anything.
            if (_flashCoroutine != flashCoroutine) yield break;

            _flashCoroutine = null;
            _swaySmoothTime = defaultSwaySmoothTime;
            handLeft.material.SetFloat("_FlashValue", 0f);
            handRight.material.SetFloat("_FlashValue", 0f);
            handLeft.material = null;
            handRight.material = null;
        }

        public void PlayGettingHitAnimation()
        {
            OnGetHitShake?.Invoke(getHitCameraShakeArgs);

            // Only an action other than Block or Default is cancelled back to Default; a block or
            // idle pose is kept.
            if (_currentFightActionType != FightActionType.Block && _currentFightActionType != FightActionType.Default)
            {
                ChangeActionType(FightActionType.Default);
                OnActionAnimationEnd?.Invoke();
            }

            // The overlay runs on the image itself, so it shows even while the hands are inactive.
            // Hand coroutines need an active object, so the hand flash is skipped then.
            damagedImage.StartCoroutine(PlayGettingHitImageAnimation());
            if (gameObject.activeInHierarchy) StartCoroutine(PlayGettingHitHandsAnimation());
        }

        public IEnumerator PlayGettingHitImageAnimation()
        {
            // Fades to damagedOpacity and waits for that, then starts the fade back to 0 without
            // waiting, so this coroutine ends as soon as the return fade begins.
            yield return damagedImage.StartCoroutine(StaticUtils.ChangeImageOpacity(damagedImage, damagedOpacity, damagedToTargetDuration));
            damagedImage.StartCoroutine(StaticUtils.ChangeImageOpacity(damagedImage, 0, damagedToOriginalDuration));
        }

        public IEnumerator PlayGettingHitHandsAnimation()
        {
            if (_flashCoroutine != null) StopCoroutine(_flashCoroutine);

            handLeft.material = chargeMaterial;
            handRight.material = chargeMaterial;
            handLeft.material.SetColor("_FlashColor", damagedFlashColor);
            handRight.material.SetColor("_FlashColor", damagedFlashColor);
            _swaySmoothTime = damagedSwaySmoothTime;

            var currentTime = Time.time;

            Func<bool> endCondition = () => Time.time >= currentTime + damagedAnimationDuration;

            _flashCoroutine = StartCoroutine(PlayFlashAnimation(damagedFlashSpeed, endCondition));
            var flashCoroutine = _flashCoroutine;

            yield return new WaitUntil(endCondition);
            if (_flashCoroutine != flashCoroutine) yield break;
            handLeft.material.SetFloat("_FlashValue", 0f);
            handRight.material.SetFloat("_FlashValue", 0f);
            _swaySmoothTime = defaultSwaySmoothTime;
            _flashCoroutine = null;
            // Sets the flash colour back to the default because this path set the damaged colour
            // on the shared material.
            handRight.material.SetColor("_FlashColor", defaultFlashColor);
            handLeft.material.SetColor("_FlashColor", defaultFlashColor);
            handLeft.material = null;
            handRight.material = null;
        }

        private void OnDisable()
        {
            if (_flashCoroutine != null) StopCoroutine(_flashCoroutine);

            _flashCoroutine = null;
            _swaySmoothTime = defaultSwaySmoothTime;
            handLeft.material.SetFloat("_FlashValue", 0f);
            handRight.material.SetFloat("_FlashValue", 0f);

            handRight.material.SetColor("_FlashColor", defaultFlashColor);
            handLeft.material.SetColor("_FlashColor", defaultFlashColor);

            handLeft.material = null;
            handRight.material = null;
        
            // Only alpha is zeroed, so the overlay keeps its tint for the next hit.
            damagedImage.color = new Color(damagedImage.color.r, damagedImage.color.g, damagedImage.color.b, 0);
        
            // Also stops the flash coroutines that were started on this object; the overlay's fades
            // run on the image and end at 0 by themselves.
            StopAllCoroutines();
        }
    }
}
