/*
 * Sets a passenger Animator's named bool, float and trigger parameters for other components.
 * Update feeds the movement speed each frame and uses zero during an interaction. After GetHit or
 * Block, IsPlayingTryGetHit stays true until the animator leaves the reaction state it entered.
 */
using System.Collections;
using UnityEngine;

namespace Passengers
{
    // Classes

    public class PassengerAnimations : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private PassengerAI aiController;
        [SerializeField] private Passenger regularController;
        private bool _isPlayingTryGetHit;
        [SerializeField] private float minTryGetHitSpeed;
        [SerializeField] private float maxTryGetHitSpeed;
        [SerializeField] private float minPunchSpeed;
        [SerializeField] private float maxPunchSpeed;
        [SerializeField] private float fliesCloudWalkSpeed;
        [SerializeField] private float toxicCloudWalkSpeed;

        // Property Getters & Setters

        public bool IsPlayingTryGetHit => _isPlayingTryGetHit;

        // Methods

        public void ExtendHand()
        {
            animator.SetBool("ExtendHand", true);
        }

        public void RetractHand()
        {
            animator.SetBool("ExtendHand", false);
        }

        private void Update()
        {
            // Speed comes from the AI's GetVelocity and drops to zero during an interaction.
            animator.SetFloat("Speed", regularController.InInteraction ? 0 : aiController.GetVelocity());
        }

        public void SetFliesCloudWalkSpeed()
        {
            animator.SetFloat("WalkSpeed", fliesCloudWalkSpeed);
        }

        public void SetToxicCloudWalkSpeed()
        {
            animator.SetFloat("WalkSpeed", toxicCloudWalkSpeed);
        }

        public void ResetWalkSpeed()
        {
            // A multiplier of 1 undoes the slower cloud walking speeds.
            animator.SetFloat("WalkSpeed", 1f);
        }

        public void StartSitting()
        {
            animator.SetBool("Sitting", true);
        }

        public void StopSitting()
        {
            animator.SetBool("Sitting", false);
        }

        public void PlayStandUp(bool isFacingUp)
        {
            // The facing flag from the ragdoll decides whether the back or front stand-up trigger
            // fires.
            if (isFacingUp) animator.SetTrigger("StandUpFromBack");
            else animator.SetTrigger("StandUpFromFront");
        }

        public void StartFighting()
        {
            animator.SetBool("InFight", true);
        }

        public void StopFighting()
        {
            animator.SetBool("InFight", false);
        }

        public void GetHit(bool isLeft)
        {
            // Seed selects the side: values from 0 to 0.5 for left, 0.5 to 1 for right.
            animator.SetFloat("Seed", isLeft ? Random.Range(0, 0.5f) : Random.Range(0.5f, 1));
            animator.SetTrigger("GetHit");
            StartCoroutine(HandleTryGetHit());
        }

        public void Punch()
        {
            animator.SetTrigger("Punch");
        }

        public void Block(bool isLeft)
        {
            animator.SetFloat("Seed", isLeft ? Random.Range(0, 0.5f) : Random.Range(0.5f, 1));
            animator.SetTrigger("Block");
            StartCoroutine(HandleTryGetHit());
        }

        private int _tryGetHitHash = -1;

        private IEnumerator HandleTryGetHit()
        {
            // After a 0.1 s wait, the current layer 0 state hash is stored, and the flag stays
            // true until the layer's state hash changes.
            yield return new WaitForSeconds(0.1f);

            _isPlayingTryGetHit = true;
            _tryGetHitHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;

            yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).fullPathHash != _tryGetHitHash);

            _tryGetHitHash = -1;
            _isPlayingTryGetHit = false;
        }

        public IEnumerator FreezeForSeconds(float seconds)
        {
            // Must be started as a coroutine. Speed 0 pauses every layer, and the speed is set
            // back to 1 afterwards rather than to its earlier value.
            animator.speed = 0;

            yield return new WaitForSeconds(seconds);

            animator.speed = 1;
        }

        public void StartPlayingGuitar()
        {
            animator.SetBool("PlayingGuitar", true);
        }

        public void StopPlayingGuitar()
        {
            animator.SetBool("PlayingGuitar", false);
        }

        public void AdditionalAttack()
        {
            animator.SetTrigger("AdditionalAttack");
        }

        public void Drink()
        {
            animator.SetTrigger("Drink");
        }
    }
}
