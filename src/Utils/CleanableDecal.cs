/*
 * A spill decal that a mop removes by holding contact for timeToClean seconds, and that plays a
 * walk sound when NPCs or the player step on or off it. Start moves the appear particles under the
 * bus at floor height with a random yaw and plays the appear sound and particles. OnTriggerStay
 * counts mop contact time, and once it is reached, CleanDecal sets the Disappear animator flag and
 * marks the decal cleaned, which stops all later trigger handling. Disappear destroys the whole
 * GameObject.
 */
using Bus;
using Stats;
using UnityEngine;

namespace Utils
{
    public class CleanableDecal : MonoBehaviour
    {
        [SerializeField]
        private StatsManagerSocket statsManagerSocket;
        [SerializeField]
        protected LayerMask npcsMask;
        [SerializeField]
        protected LayerMask playerMask;
        [SerializeField]
        private AudioSource walkSound;
        [SerializeField]
        private float walkSoundCooldown;
        /// <summary>
        /// The Time.time after which the next walk sound may play; 0 at start, so the first contact
        /// always plays.
        /// </summary>
        private float _walkSoundCooldownTimer;
        [SerializeField]
        private ParticleSystem appearParticles;
        [SerializeField]
        private ParticleSystem idleParticles;
        [SerializeField]
        private AudioSource appearSound;
        [SerializeField]
        private LayerMask mopMask;
        [SerializeField]
        private float timeToClean;
        /// <summary>
        /// Seconds of mop contact so far; it is not reset when the mop leaves, so cleaning can be
        /// done over several passes.
        /// </summary>
        private float _timeCleaned;
        [SerializeField]
        private AudioSource cleanSound;
        [SerializeField]
        private AudioSource cleanedSound;
        [SerializeField]
        protected Animator animator;
        private bool _isCleaned;
        private Transform _busTransform;
        [SerializeField]
        private float busFloorHeight;

        private void Start()
        {
            _busTransform = FindObjectOfType<BusUnit>().transform;
            _walkSoundCooldownTimer = 0;
            idleParticles.Play();
            // PlayClipAtPoint plays on a temporary source, so the sound does not depend on this
            // object's AudioSource.
            AudioSource.PlayClipAtPoint(appearSound.clip, transform.position, appearSound.volume);
            appearParticles.Play();
            // Reparented to the bus so the particles move with it; the local y is set to
            // busFloorHeight and x and z are kept.
            appearParticles.transform.SetParent(_busTransform);
            appearParticles.transform.localPosition = new Vector3(appearParticles.transform.localPosition.x, busFloorHeight, appearParticles.transform.localPosition.z);
            appearParticles.transform.localRotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
        }

        private void OnTriggerStay(Collider other)
        {
            if (_isCleaned)
            {
                return;
            }

            // Layer test with a bit mask: a collider on layer 8 matches when bit 256 is set in the
            // mask.
            if ((mopMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                _timeCleaned += Time.deltaTime;
                animator.SetTrigger("Clean");
                // CleanDecal sets _isCleaned, so this branch and the stat increment run once.
                if (_timeCleaned >= timeToClean)
                {
                    CleanDecal();
                    if (statsManagerSocket?.Instance != null)
                    {
                        statsManagerSocket.Instance.SpillsCleaned += 1;
                    }
                }
            }
        }

        /// <summary>
        /// When called from elsewhere, this does not increment SpillsCleaned; only the mop path
        /// does that.
        /// </summary>
        public void CleanDecal()
        {
            animator.SetBool("Disappear", true);
            cleanedSound.Play();
            _isCleaned = true;
        }

        public virtual void OnTriggerEnter(Collider other)
        {
            if (_isCleaned)
            {
                return;
            }
            // Both enter and exit share one cooldown, so stepping on and straight off plays one
            // sound when walkSoundCooldown is longer than the contact.
            if (Time.time < _walkSoundCooldownTimer)
            {
                return;
            }

            if ((npcsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                walkSound.Play();
                _walkSoundCooldownTimer = Time.time + walkSoundCooldown;
            }
            if ((playerMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                walkSound.Play();
                _walkSoundCooldownTimer = Time.time + walkSoundCooldown;
            }
        }

        public virtual void OnTriggerExit(Collider other)
        {
            if (_isCleaned)
            {
                return;
            }
            if (Time.time < _walkSoundCooldownTimer)
            {
                return;
            }

            if ((npcsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                walkSound.Play();
                _walkSoundCooldownTimer = Time.time + walkSoundCooldown;
            }
            if ((playerMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                walkSound.Play();
                _walkSoundCooldownTimer = Time.time + walkSoundCooldown;
            }
        }

        public void PlayCleanSound()
        {
            cleanSound.Play();
        }

        public void Disappear()
        {
            Destroy(gameObject);
        }
    }
}
