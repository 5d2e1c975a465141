/*
 * Runs the player's leg kick. An input callback fires the animator trigger. The public
 * SetIsAttacking, UnsetIsAttacking, OnImpact and OnAnimationEnd methods are left for outside
 * callers, since nothing in this class calls them. The attack collider is live only between
 * SetIsAttacking and UnsetIsAttacking. A passenger touched in that window is knocked back, and the
 * hit is recorded so OnImpact can strengthen the camera shake and change the kick sound. A
 * two-second coroutine unsets the attack if nothing else does.
 */
using System.Collections;
using System.Collections.Generic;
using Handing.Shop.SellableItems.LegUpgrade;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace Player.Leg
{
    public class LegAttack : MonoBehaviour
    {
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private Animator animator;
    
        [SerializeField] private Collider attackCollider;
        [SerializeField] private LayerMask attackableMask;

        [SerializeField] private LegLevelStrategy levelStrategy;
        public LegLevelStrategy LevelStrategy => levelStrategy;
        
        [SerializeField] private SellableLegUpgradeFactory sellableLegUpgradeFactory;

        public bool CanAttack
        {
            get => _canAttack;
            set => _canAttack = value;
        }
        private bool _canAttack = true;

        private Coroutine _unsetAfterTimeCoroutine;

        private bool _isAttacking;
        [HideInInspector] public UnityEvent OnAttackAnimationEnd;
        private bool _hasHit;

        [SerializeField] private CameraShakeEventArgs cameraShakeEventArgs;

        public CameraShakeEvent OnImpactInAnimation;
        
        [SerializeField] private PlayerSounds playerSounds;

        private void Awake()
        {
            // The factory is given this instance on Awake.
            sellableLegUpgradeFactory.LegAttack = this;
        }

        private void Start()
        {
            animator.keepAnimatorStateOnDisable = true;
        }

        public void Attack(InputAction.CallbackContext context)
        {
            if(!_canAttack) return;
            if (!context.performed) return;
            if(!enabled) return;
            if(Menus.PauseMenu.IsPaused) return;
            // A new trigger is refused while the collider window is open, so kicks cannot be
            // queued mid-swing.
            if (_isAttacking) return;
            animator.SetTrigger("Attack");
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_isAttacking && (attackableMask.value & 1 << other.transform.gameObject.layer) > 0)
            {
                // Any attackable-layer contact counts as a hit, even when no PassengerAI is found
                // on it.
                _hasHit = true;
                var passenger = other.GetComponentInParent<Passengers.PassengerAI>();
                if (passenger)
                {
                    // The push direction is the parent's forward plus the grandparent's up, scaled
                    // by KnockPower. For example, forward (0,0,1), up (0,1,0) and KnockPower 5
                    // give (0,5,5), which is a diagonal launch forward and upward.
                    passenger.HandleGettingHit((transform.parent.forward + transform.parent.parent.up) * levelStrategy.KnockPower,0.5f, ForceMode.Impulse, true);
                }
            }
        }

        public void SetIsAttacking()
        {
            attackCollider.enabled = true;
            _isAttacking = true;
            // This is a fallback in case UnsetIsAttacking is not called. UnsetIsAttacking stops
            // it, so an early unset cancels the timer.
            _unsetAfterTimeCoroutine = StartCoroutine(UnsetAfterTime());
        }

        private IEnumerator UnsetAfterTime()
        {
            yield return new WaitForSeconds(2);
            UnsetIsAttacking();
        }
    
        public void UnsetIsAttacking()
        {
            if (_unsetAfterTimeCoroutine != null)
            {
                StopCoroutine(_unsetAfterTimeCoroutine);
                _unsetAfterTimeCoroutine = null;
            }
            attackCollider.enabled = false;
            _isAttacking = false;
        }

        public void OnImpact()
        {
            // The serialized args are copied, so multiplying amplitude and frequency does not
            // build up on the template over repeated kicks.
            CameraShakeEventArgs shakeArgs = new CameraShakeEventArgs(cameraShakeEventArgs);
            shakeArgs.Amplitude *= _hasHit ? levelStrategy.HitShakeMultiplier : 1;
            shakeArgs.Frequency *= _hasHit ? levelStrategy.HitShakeMultiplier : 1;
            OnImpactInAnimation.Invoke(shakeArgs);
            playerSounds.PlayLegAttackSound(_hasHit);
            // The hit flag is cleared here and in OnAnimationEnd, so the next kick starts as a
            // miss.
            _hasHit = false;
        }
    
        public void SetLevelStrategy(LegLevelStrategy strategy)
        {
            levelStrategy = strategy;
        }

        public void OnAnimationEnd()
        {
            OnAttackAnimationEnd.Invoke();
            _hasHit = false;
        }

        private void OnEnable()
        {
            // Forces layer 0 back to the start of the Empty state. Start makes the animator keep
            // its state on disable, so without this the leg could resume mid-kick.
            animator.Play("Empty", 0, 0);
        }

        private void OnDisable()
        {
            // Turning the collider off on disable keeps a disabled leg from hitting anything.
            UnsetIsAttacking();
        }
    }
}
