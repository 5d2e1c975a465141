/*
 * Adds passenger-specific behaviour to the base ragdoll: it wires every RagdollBone under the root
 * to react when grabbed, and it drops held bones after a release time set by the passenger's
 * current state. It also blends the limp pose into the first frame of a stand-up clip. Awake
 * caches all transforms under the root in one fixed order and samples both stand-up clips into
 * arrays indexed the same way. A stand-up needs DetermineDirection and
 * PopulateRagdollBoneTransforms before TransitionBonesToStandUp, because that coroutine reads both
 * the facing flag and the captured limp pose. AlignPositionToHips and AlignRotationToHips move the
 * root under the fallen hips while keeping the hips where they are.
 */
using System;
using System.Collections;
using System.Linq;
using Passengers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Utils.Ragdolls
{
    public class PassengerRagdollController : RagdollController
    {
        [SerializeField] private Passenger regularController;
        [SerializeField] private PassengerAI aiController;

        /// <summary>
        /// Holds one local position and rotation. Because it is a class, each array slot needs its
        /// own instance, which Awake creates before any pose is written.
        /// </summary>
        public class BoneTransform
        {
            public Vector3 Position { get; set; }
            public Quaternion Rotation { get; set; }
        }

        /// <summary>
        /// These three arrays run parallel to _bonesTransforms, so index i in each one refers to
        /// the same bone transform.
        /// </summary>
        private BoneTransform[] _standUpFromBackBoneTransforms;
        private BoneTransform[] _standUpFromFrontBoneTransforms;
        private BoneTransform[] _ragdollBoneTransforms;

        private Transform[] _bonesTransforms;

        private RagdollBone[] _ragdollBones;
        public RagdollBone[] RagdollBones => _ragdollBones;

        [SerializeField] private AnimationClip standUpFromBackClip;
        [SerializeField] private AnimationClip standUpFromFrontClip;
        [SerializeField] private float timeToTransitionBones;

        /// <summary>
        /// Set only by DetermineDirection. It chooses both the stand-up clip pose and the look
        /// direction in AlignRotationToHips.
        /// </summary>
        private bool _isFacingUp;
        public bool IsFacingUp => _isFacingUp;

        [SerializeField] private LayerMask obstaclesMask;   
        [SerializeField] private LayerMask bonesCollisionSoundMask;
        [SerializeField] private InputActionReference interactAction;

        [SerializeField] private float slipperyReleaseTime;
        [SerializeField] private float wetReleaseTime;
        [SerializeField] private float mouthwashedReleaseTime;
        [SerializeField] private float borschedReleaseTime;
        
        /// <summary>
        /// Time of the latest grab on any bone. Update measures the release times from this value.
        /// </summary>
        private float _lastTakeTime;
        /// <summary>
        /// True for cantHitControllerTime seconds after each grab, as set by
        /// ManageControllerImmunity.
        /// </summary>
        private bool _cantHitController;
        [SerializeField] private float cantHitControllerTime;
        
        public event Action OnLocationToCopyNullified;
        public event Action OnAnimatorEnabled;

        public bool HasBoneThatCopiesLocation => _ragdollBones.Any(rb => rb.LocationToCopy != null);
        
        public bool CantHitController => _cantHitController;

        protected override void Awake()
        {
            base.Awake();

            // Each bone gets its masks and input action here, before its own Start runs; that
            // Start subscribes to the action and would fail without it.
            _ragdollBones = ragdollRoot.GetComponentsInChildren<RagdollBone>();
            foreach (var rb in _ragdollBones)
            {
                rb.ObstaclesMask = obstaclesMask;
                rb.CollisionSoundMask = bonesCollisionSoundMask;
                rb.InteractAction = interactAction;
                // Handlers run in the order they are added: mark the passenger, reset the AI's hit
                // values, switch to ragdoll, record the grab time, clear every copied location,
                // then start immunity.
                rb.OnInteracted += () => regularController.BoneHasBeenInteracted = true;
                rb.OnInteracted += () => aiController.ResetGettingHitValues(.5f);
                rb.OnInteracted += () => EnableRagdoll();
                rb.OnInteracted += () => _lastTakeTime = Time.time;
                // Clearing LocationToCopy gives each bone back gravity and non-kinematic physics.
                // The grabbed bone still ends up kinematic, because its TurnOnInteraction invokes
                // OnInteracted first and only then makes itself kinematic.
                rb.OnInteracted += () =>
                {
                    _ragdollBones.ToList().ForEach(rb =>
                    {
                        if (rb.LocationToCopy != null)
                        {
                            rb.LocationToCopy = null;
                        }
                        // Raised once for each bone in the list, whether or not that bone had a
                        // location to copy.
                        OnLocationToCopyNullified?.Invoke();
                    });
                };
                rb.OnInteracted += () => StartCoroutine(ManageControllerImmunity());
            }

            // GetComponentsInChildren includes ragdollRoot itself. The order of this array fixes
            // the indexes used by all three pose arrays, so the hierarchy under the root must not
            // change after Awake.
            _bonesTransforms = ragdollRoot.GetComponentsInChildren<Transform>();
            _standUpFromBackBoneTransforms = new BoneTransform[_bonesTransforms.Length];
            _standUpFromFrontBoneTransforms = new BoneTransform[_bonesTransforms.Length];
            _ragdollBoneTransforms = new BoneTransform[_bonesTransforms.Length];
            
            for (int i = 0; i < _bonesTransforms.Length; i++)
            {
                _standUpFromBackBoneTransforms[i] = new BoneTransform();
                _standUpFromFrontBoneTransforms[i] = new BoneTransform();
                _ragdollBoneTransforms[i] = new BoneTransform();
            }

            PopulateStandUpFromBackBoneTransforms();
            PopulateStandUpFromFrontBoneTransforms();
        }

        private void Update()
        {
            // Each state flag has its own timeout. For example, with slipperyReleaseTime 2 and a
            // grab at 10 s, a slippery passenger's bones are released on the first frame after 12
            // s. More than one branch can fire in the same frame.
            if (regularController.IsSlippery && Time.time - _lastTakeTime > slipperyReleaseTime)
            {
                TurnOffBoneInteraction();
            }
            if (regularController.IsWet && Time.time - _lastTakeTime > wetReleaseTime)
            {
                TurnOffBoneInteraction();
            }
            if (regularController.IsMouthwashed && Time.time - _lastTakeTime > mouthwashedReleaseTime)
            {
                TurnOffBoneInteraction();
            }
            if (regularController.IsBorsched && Time.time - _lastTakeTime > borschedReleaseTime)
            {
                TurnOffBoneInteraction();
            }
        }

        public void TurnOffBoneInteraction()
        {
            // Only bones currently held are released, so their let-go sound and OnStopInteracted
            // fire just for those.
            foreach (var rb in _ragdollBones.Where(rb => rb.IsInteracted))
            {
                rb.TurnOffInteraction();
            }
        }

        public override void EnableAnimator(bool switchCollidersAndRigidbodiesImmediately = true)
        {
            base.EnableAnimator(switchCollidersAndRigidbodiesImmediately);
            foreach (var rb in _ragdollBones)
            {
                // After the animator takes over, every bone counts as back in the bus until a bus
                // trigger exit sets the flag again.
                rb.HasLeftBus = false;
            }
            OnAnimatorEnabled?.Invoke();
        }

        public void AlignPositionToHips(LayerMask groundMask)
        {
            var originalHipsPosition = ragdollRoot.position;
            // Moving the root also moves its child hips, so the hips' world position is saved
            // first and restored at the end.
            transform.position = ragdollRoot.position;

            // The downward ray from the hips decides the final height. On a hit, the root is
            // placed at the hit point converted into its parent's local space, so a parent is
            // required. With no hit, the root stays at the hips' position.
            if (Physics.Raycast(transform.position, Vector3.down, out var hit, Mathf.Infinity, groundMask))
            {
                transform.localPosition =
                    transform.parent.transform.InverseTransformPoint(hit.point);
            }
            
            ragdollRoot.position = originalHipsPosition;
        }

        public void AlignRotationToHips()
        {
            var originalHipsPosition = ragdollRoot.position;
            var originalHipsRotation = ragdollRoot.rotation;

            // A body lying face up uses the hips' down axis and a face-down body uses the up axis.
            // The y component is zeroed so the root only turns about the vertical axis.
            var directionToLook = _isFacingUp ? -ragdollRoot.up : ragdollRoot.up;
            directionToLook.y = 0;
            directionToLook.Normalize();

            var fromToRotation = Quaternion.FromToRotation(transform.forward, directionToLook);
            // The combined world rotation is converted to a local one by removing the parent's
            // rotation, and the saved hips pose is then restored so only the root turns.
            var targetRotation =
                Quaternion.Inverse(transform.parent.transform.rotation) * (transform.rotation * fromToRotation);
            transform.localRotation = targetRotation;

            ragdollRoot.position = originalHipsPosition;
            ragdollRoot.rotation = originalHipsRotation;
        }

        public bool HipsCloseToGround(float maxDistance, LayerMask groundMask)
        {
            return Physics.Raycast(ragdollRoot.position, Vector3.down, maxDistance, groundMask);
        }

        /// <summary>
        /// Copies local position and rotation from _bonesTransforms into the given array by
        /// matching index.
        /// </summary>
        private void PopulateBoneTransforms(BoneTransform[] boneTransforms)
        {
            for (int i = 0; i < boneTransforms.Length; i++)
            {
                boneTransforms[i].Position = _bonesTransforms[i].transform.localPosition;
                boneTransforms[i].Rotation = _bonesTransforms[i].transform.localRotation;
            }
        }
        
        public void PopulateRagdollBoneTransforms()
        {
            PopulateBoneTransforms(_ragdollBoneTransforms);
        }

        private void PopulateStandUpFromBackBoneTransforms()
        {
            var originalPos = transform.position;
            var originalRot = transform.rotation;
            
            // Sampling frame 0 poses the whole hierarchy, including the root. Only the root's
            // position and rotation are restored afterwards, so the bones keep the sampled pose
            // until something moves them.
            standUpFromBackClip.SampleAnimation(gameObject, 0);
            PopulateBoneTransforms(_standUpFromBackBoneTransforms);

            transform.position = originalPos;
            transform.rotation = originalRot;
        }
        
        private void PopulateStandUpFromFrontBoneTransforms()
        {
            var originalPos = transform.position;
            var originalRot = transform.rotation;

            standUpFromFrontClip.SampleAnimation(gameObject, 0);
            PopulateBoneTransforms(_standUpFromFrontBoneTransforms);
            
            transform.position = originalPos;
            transform.rotation = originalRot;
        }

        /// <summary>
        /// Blends each bone linearly from the captured limp pose toward the chosen stand-up pose
        /// over timeToTransitionBones seconds, with hit sounds muted during the blend.
        /// </summary>
        public IEnumerator TransitionBonesToStandUp()
        {
            foreach (var rb in _ragdollBones)
            {
                rb.ForbidHitSounds = true;
            }
            var startTime = Time.time;
            var finishTime = startTime + timeToTransitionBones;

            while (Time.time < finishTime)
            {
                // For example, with timeToTransitionBones 0.5 and 0.25 s elapsed, t is 0.5 and
                // each bone sits halfway between the two poses.
                var t = (Time.time - startTime) / timeToTransitionBones;
                for (int i = 0; i < _bonesTransforms.Length; i++)
                {
                    
                    if (_isFacingUp)
                    {
                        _bonesTransforms[i].localPosition = Vector3.Lerp(_ragdollBoneTransforms[i].Position,
                            _standUpFromBackBoneTransforms[i].Position, t);
                        _bonesTransforms[i].localRotation = Quaternion.Lerp(_ragdollBoneTransforms[i].Rotation,
                            _standUpFromBackBoneTransforms[i].Rotation, t);
                    }
                    else
                    {
                        _bonesTransforms[i].localPosition = Vector3.Lerp(_ragdollBoneTransforms[i].Position,
                            _standUpFromFrontBoneTransforms[i].Position, t);
                        _bonesTransforms[i].localRotation = Quaternion.Lerp(_ragdollBoneTransforms[i].Rotation,
                            _standUpFromFrontBoneTransforms[i].Rotation, t);
                    }
                }

                // Waits one frame so the blend advances with real time.
                yield return null;
            }
            foreach (var rb in _ragdollBones)
            {
                rb.ForbidHitSounds = false;
            }
        }

        public void DetermineDirection()
        {
            // The hips' forward axis pointing upward (y > 0) means facing up. A y of exactly 0
            // counts as facing down.
            _isFacingUp = ragdollRoot.forward.y > 0;
        }

        /// <summary>
        /// Sets CantHitController for cantHitControllerTime seconds. Every grab starts its own
        /// coroutine.
        /// </summary>
        private IEnumerator ManageControllerImmunity()
        {
            _cantHitController = true;
            yield return new WaitForSeconds(cantHitControllerTime);
            _cantHitController = false;
        }
    }
}
