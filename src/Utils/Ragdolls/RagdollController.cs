/*
 * Switches a character between animator-driven motion and physics ragdoll. Awake collects every
 * Rigidbody, CharacterJoint and Collider under ragdollRoot. SwitchCollidersAndRigidbodies then
 * gives physics either to the single main rigidbody and collider or to that bone set.
 * EnableRagdoll and EnableAnimator turn the animator off or on and, unless told to defer, switch
 * the physics set as well, with _ragdollEnabled stopping a second entry into ragdoll.
 */
using Menus;
using UnityEngine;

namespace Utils.Ragdolls
{
    public class RagdollController : MonoBehaviour
    {
        [SerializeField] protected Animator animator;
        [SerializeField] protected Transform ragdollRoot;

        protected Rigidbody[] _rigidbodies;
        protected CharacterJoint[] _joints;
        protected Collider[] _colliders;
        
        [SerializeField] protected Rigidbody mainRigidbody;
        [SerializeField] protected Collider mainCollider;

        /// <summary>
        /// Starts true, so EnableRagdoll does nothing until EnableAnimator has run at least once.
        /// </summary>
        private bool _ragdollEnabled = true;
        
        public Transform RagdollRoot => ragdollRoot;

        protected virtual void Awake()
        {
            _rigidbodies = ragdollRoot.GetComponentsInChildren<Rigidbody>();
            _joints = ragdollRoot.GetComponentsInChildren<CharacterJoint>();
            _colliders = ragdollRoot.GetComponentsInChildren<Collider>();
        }

        public void EnableRagdoll(bool switchCollidersAndRigidbodiesImmediately = true)
        {
            if (_ragdollEnabled)
            {
                return;
            }
            
            if (ragdollRoot == null)
            {
                return;
            }
            
            _ragdollEnabled = true;
            
            animator.enabled = false;
            // When the caller defers, the bones keep their current physics settings until
            // SwitchCollidersAndRigidbodies(0) is called.
            if (switchCollidersAndRigidbodiesImmediately)
            {
                SwitchCollidersAndRigidbodies(0);
            }
            
        }

        public virtual void EnableAnimator(bool switchCollidersAndRigidbodiesImmediately = true)
        {
            if (ragdollRoot == null)
            {
                return;
            }

            // Physics is handed back to the main body before the animator restarts.
            if (switchCollidersAndRigidbodiesImmediately)
            {
                SwitchCollidersAndRigidbodies(1);
            }
            
            _ragdollEnabled = false;
            
            animator.enabled = true;
            // Rebind resets the animator's bindings and Update(0) applies the current pose at
            // once, without waiting for the next frame.
            animator.Rebind();
            animator.Update(0);
        }
        
        /// <summary>
        /// Only the value 1 selects the main body; any other value takes the ragdoll branch.
        /// </summary>
        public void SwitchCollidersAndRigidbodies(int toMainOnes)
        {
            if (toMainOnes == 1)
            {
                foreach (var joint in _joints)
                {
                    joint.enableCollision = false;
                }

                foreach (var coll in _colliders)
                {
                    coll.enabled = false;
                }

                foreach (var rb in _rigidbodies)
                {
                    rb.isKinematic = true;
                    rb.detectCollisions = false;
                    rb.useGravity = false;
                }

                mainCollider.enabled = true;

                mainRigidbody.isKinematic = false;
                mainRigidbody.detectCollisions = true;
                mainRigidbody.useGravity = true;
                // Clearing velocity stops the main body from carrying leftover motion into
                // animated movement.
                mainRigidbody.velocity = Vector3.zero;
            }
            else
            {
                mainCollider.enabled = false;

                mainRigidbody.detectCollisions = false;
                mainRigidbody.useGravity = false;
                mainRigidbody.isKinematic = true;

                foreach (var joint in _joints)
                {
                    joint.enableCollision = true;
                }

                foreach (var coll in _colliders)
                {
                    coll.enabled = true;
                }

                foreach (var rb in _rigidbodies)
                {
                    rb.isKinematic = false;
                    // Every bone starts the ragdoll from rest, and only forces applied afterwards
                    // move it.
                    rb.velocity = Vector3.zero;
                    rb.detectCollisions = true;
                    rb.useGravity = true;
                }
            }
        }
        
        public void ApplyForceToRagdoll(Vector3 force, ForceMode mode)
        {
            foreach (var rb in _rigidbodies)
            {
                // The force is split evenly across the bodies. For example, a force of 100 over 10
                // rigidbodies gives 10 each, so the total stays 100.
                rb.AddForce(force / _rigidbodies.Length, mode);
            }
        }
    }
}
