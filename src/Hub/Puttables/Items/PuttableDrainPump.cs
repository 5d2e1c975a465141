/*
 * Pumps water out of the bus every frame while it is working. At random it breaks until the player
 * repairs it through the IInteractable interface. Update drives three things from the _isBroken
 * flag: periodic break rolls, pumping, and resetting the tint. Break starts a coroutine that
 * flashes the tint, and Fix stops it and restarts the break timer.
 */
namespace Hub.Puttables.Items
{
    using System.Collections;
    using System.Collections.Generic;
    using Bus;
    using Utils;
    using UnityEngine;

    public class PuttableDrainPump : MonoBehaviour, IInteractable
    {
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private AudioSource fixSound;
        [SerializeField] private AudioSource breakSound;
        [SerializeField] private ParticleSystem breakParticleSystem;

        [SerializeField] private Color brokenColor;
        [SerializeField] private float brokenColorTickTime;
        private Coroutine _brokenColorChangeCoroutine;

        [SerializeField] private float breakDecisionCooldown;
        private float _lastBreakDecisionTime;
        [SerializeField] private float breakChance;
        private bool _isBroken;
        private bool _isInteractable;

        [SerializeField] private int fixCost;
        /// <summary>
        /// This is true only between Break and Fix, so the pump accepts interaction only while it
        /// is broken.
        /// </summary>
        public bool IsInteractable => _isInteractable;
        /// <summary>
        /// fixCost is exposed here as the price of the repair interaction.
        /// </summary>
        public int InteractCost => fixCost;
        public bool IsHold => false;
        public float HoldTime => 0;

        [SerializeField] private float pumpForce;
        private BusUnit _busUnit;
        [SerializeField] private Animator animator;
        [SerializeField] private AudioSource pumpSound;

        private void Start()
        {
            _lastBreakDecisionTime = Time.time;

            // The pump uses the first BusUnit found. Update dereferences it every frame, so a
            // BusUnit must exist in the scene.
            _busUnit = FindObjectOfType<BusUnit>();
        }

        private void Update()
        {
            // The pump rolls at most once per breakDecisionCooldown seconds, and only while
            // working. With a cooldown of 10 and breakChance of 0.2, about one roll in five breaks
            // it. Random.value lies in [0, 1], so a breakChance of 1 breaks it on the first roll.
            if (!_isBroken && Time.time - _lastBreakDecisionTime > breakDecisionCooldown)
            {
                _lastBreakDecisionTime = Time.time;
                if (Random.value < breakChance)
                {
                    Break();
                }
            }

            // Fix can stop the flashing mid-fade and leave a partial tint. This restores white
            // once the pump is working again.
            if (!_isBroken && meshRenderer.material.color != Color.white)
            {
                meshRenderer.material.color = Color.white;
            }

            // Pumps every frame; PumpWater scales the force by frame time. The animator flag
            // guards the sound so it starts and stops only once per change.
            if (!_isBroken && _busUnit.WaterSurfaceActive)
            {
                _busUnit.PumpWater(pumpForce);
                if (!animator.GetBool("IsPumping"))
                {
                    animator.SetBool("IsPumping", true);
                    pumpSound.Play();
                }
            }
            else if (animator.GetBool("IsPumping"))
            {
                animator.SetBool("IsPumping", false);
                pumpSound.Stop();
            }
        }

        /// <summary>
        /// The pump plays the break effects and marks itself broken and interactable. The Update
        /// branches then stop pumping, and the flashing coroutine starts.
        /// </summary>
        private void Break()
        {
            breakSound.Play();
            breakParticleSystem.Play();
            // Unparenting leaves the break particles free in world space instead of moving with
            // the pump. Fix parents them back.
            breakParticleSystem.transform.SetParent(null);
            _isInteractable = true;
            _isBroken = true;
            _brokenColorChangeCoroutine = StartCoroutine(PlayBrokenColorChange());
        }

        private void Fix()
        {
            if (_brokenColorChangeCoroutine != null)
            {
                StopCoroutine(_brokenColorChangeCoroutine);
            }

            _brokenColorChangeCoroutine = null;

            fixSound.Play();
            _isBroken = false;
            _isInteractable = false;
            breakParticleSystem.Stop();
            breakParticleSystem.transform.SetParent(transform);
            // Restarting the timer gives the player a full cooldown after a repair before the next
            // break roll.
            _lastBreakDecisionTime = Time.time;
        }

        public void Interact(GameObject interactor)
        {
            Fix();
        }

        /// <summary>
        /// One cycle fades to brokenColor and back to white, each half taking brokenColorTickTime /
        /// 2. A tick time of 1 gives 0.5 s each way. The loop exits after a full cycle once
        /// _isBroken is false, but Fix normally stops it first.
        /// </summary>
        private IEnumerator PlayBrokenColorChange()
        {
            while (_isBroken)
            {
                yield return StartCoroutine(StaticUtils.ChangeRenderersColor(
                    new (){ meshRenderer },
                    brokenColor,
                    brokenColorTickTime / 2));

                yield return StartCoroutine(StaticUtils.ChangeRenderersColor(
                    new (){ meshRenderer },
                    Color.white,
                    brokenColorTickTime / 2));
            }
        }
    }
}
