/*
 * Damages a controller once, when it passes through the trap's trigger while it is in the bus and
 * following the player. Destroy lets the trap remove itself afterwards.
 */
namespace Hub.Puttables.Items
{
    using Controllers;
    using UnityEngine;

    public class PuttableInspectorTrap : MonoBehaviour
    {
        [SerializeField] private Collider triggerCollider;
        [SerializeField] private AudioSource activateSound;
        [SerializeField] private Animator animator;

        public void HandleControllerTriggerEnter(Collider other)
        {
            Controller inspector = other.GetComponent<Controller>();
            if (inspector == null || !inspector.IsInBus)
            {
                return;
            }

            if (!inspector.IsFollowingPlayer)
            {
                return;
            }

            // The hit deals half of the controller's maximum health.
            inspector.HandleGettingHit(inspector.MaxHealth / 2, 1);
            // Disabling the collider means the trap fires only once.
            triggerCollider.enabled = false;
            activateSound.Play();
            animator.SetTrigger("Activate");
        }

        /// <summary>
        /// Inside this method, Destroy(gameObject) resolves to Unity's Object.Destroy overload,
        /// which takes an argument, so it does not call this method again. It removes the whole
        /// trap object.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
