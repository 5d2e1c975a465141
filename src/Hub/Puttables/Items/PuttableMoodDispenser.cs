/*
 * Tracks the objects reported as in sight, through TryAdd and TryRemove. When enough of them are
 * present and the cooldown has passed, it sprays and lowers the discontent of each passenger among
 * them by 1.
 */
namespace Hub.Puttables.Items
{
    using System.Collections.Generic;
    using System.Linq;
    using Passengers;
    using UnityEngine;

    public class PuttableMoodDispenser : MonoBehaviour
    {
        /// <summary>
        /// The list holds no duplicates and no nulls, because both Try methods check before
        /// changing it.
        /// </summary>
        List<GameObject> _npcsInSight = new List<GameObject>();

        [SerializeField] private int sprayNPCsThreshold;
        [SerializeField] private float sprayCooldown;
        private float _lastSprayTime;
        [SerializeField] private AudioSource spraySound;
        [SerializeField] private ParticleSystem sprayParticles;

        private void Update()
        {
            // Both conditions must hold. With a threshold of 3 and a cooldown of 5, two NPCs never
            // trigger a spray, and three NPCs trigger at most one spray every 5 seconds.
            if (_npcsInSight.Count >= sprayNPCsThreshold &&
                Time.time - _lastSprayTime > sprayCooldown)
            {
                // PlayOneShot lets a new spray sound overlap one that is still playing.
                spraySound.PlayOneShot(spraySound.clip, spraySound.volume);
                sprayParticles.Play();
                _lastSprayTime = Time.time;
                // This drops entries whose objects have been destroyed, which Unity treats as
                // null, before any passengers are looked up.
                _npcsInSight = _npcsInSight.Where(obj => obj != null).ToList();
                // The Passenger is searched upward from each object. Objects without one give null
                // and are skipped below.
                var npcsInRange = _npcsInSight.Select(collider => collider?.GetComponentInParent<Passenger>());
                foreach (var npc in npcsInRange)
                {
                    if (npc != null)
                    {
                        npc.DecreaseDiscontent(1f, false);
                    }
                }
            }
        }

        public void TryAddNPCInSight(GameObject obj)
        {
            if (obj != null && !_npcsInSight.Contains(obj))
            {
                _npcsInSight.Add(obj);
            }
        }

        public void TryRemoveNPCInSight(GameObject obj)
        {
            if (obj != null && _npcsInSight.Contains(obj))
            {
                _npcsInSight.Remove(obj);
            }
        }
    }
}
