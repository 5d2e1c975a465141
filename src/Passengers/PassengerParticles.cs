/*
 * Gives other passenger code one place to start and stop the particle effects tied to passenger
 * states and reactions, each kept in its own serialized slot. Every method checks its slot before
 * calling the Unity ParticleSystem Play or Stop method, so a slot left empty in the Inspector
 * makes that call do nothing instead of throwing. The methods share no state and can be called in
 * any order. The two discontent effects expose only a play method, while each of the other effects
 * has a matching play and stop pair.
 */
using UnityEngine;

namespace Passengers
{
    public class PassengerParticles : MonoBehaviour
    {
        /// <summary>
        /// Played on its own whenever discontent drops; no stop method exists for this slot.
        /// </summary>
        [SerializeField] private ParticleSystem decreaseDiscontentParticles;
        /// <summary>
        /// Counterpart of the slot above for a rise in discontent, likewise play-only.
        /// </summary>
        [SerializeField] private ParticleSystem increaseDiscontentParticles;
        
        /// <summary>
        /// Each slot from here down has both play and stop methods, so callers can switch an
        /// ongoing effect on and off as a state begins and ends.
        /// </summary>
        [SerializeField] private ParticleSystem knockoutParticles;
        [SerializeField] private ParticleSystem valuableItemParticles;
        [SerializeField] private ParticleSystem stinkyParticles;
        [SerializeField] private ParticleSystem sandyParticles;
        [SerializeField] private ParticleSystem slipperyParticles;
        [SerializeField] private ParticleSystem wetParticles;
        [SerializeField] private ParticleSystem mouthwashedParticles;
        [SerializeField] private ParticleSystem borschedParticles;
        [SerializeField] private ParticleSystem teleportParticles;
        
        public void PlayDecreaseDiscontentParticles()
        {
            // Unity's overloaded null check also treats a destroyed ParticleSystem as null, so the
            // same guard covers an unassigned slot and a destroyed one.
            if (decreaseDiscontentParticles != null)
            {
                decreaseDiscontentParticles.Play();
            }
        }
        
        public void PlayIncreaseDiscontentParticles()
        {
            if (increaseDiscontentParticles != null)
            {
                increaseDiscontentParticles.Play();
            }
        }
        
        public void PlayKnockoutParticles()
        {
            if (knockoutParticles != null)
            {
                knockoutParticles.Play();
            }
        }
        
        /// <summary>
        /// Stop uses the ParticleSystem default behaviour, so whether live particles vanish at once
        /// or fade out depends on Unity's default stop mode, not on this class.
        /// </summary>
        public void StopKnockoutParticles()
        {
            if (knockoutParticles != null)
            {
                knockoutParticles.Stop();
            }
        }
        
        public void PlayValuableItemParticles()
        {
            if (valuableItemParticles != null)
            {
                valuableItemParticles.Play();
            }
        }
        
        /// <summary>
        /// Pairs with PlayValuableItemParticles; a caller that starts this effect needs to stop it
        /// here.
        /// </summary>
        public void StopValuableItemParticles()
        {
            if (valuableItemParticles != null)
            {
                valuableItemParticles.Stop();
            }
        }
        
        public void PlayStinkyParticles()
        {
            if (stinkyParticles != null)
            {
                stinkyParticles.Play();
            }
        }

        public void StopStinkyParticles()
        {
            if (stinkyParticles != null)
            {
                stinkyParticles.Stop();
            }
        }
        
        public void PlaySandyParticles()
        {
            if (sandyParticles != null)
            {
                sandyParticles.Play();
            }
        }
        
        public void StopSandyParticles()
        {
            if (sandyParticles != null)
            {
                sandyParticles.Stop();
            }
        }
        
        public void PlaySlipperyParticles()
        {
            if (slipperyParticles != null)
            {
                slipperyParticles.Play();
            }
        }
        
        public void StopSlipperyParticles()
        {
            if (slipperyParticles != null)
            {
                slipperyParticles.Stop();
            }
        }
        
        public void PlayWetParticles()
        {
            if (wetParticles != null)
            {
                wetParticles.Play();
            }
        }
        
        public void StopWetParticles()
        {
            if (wetParticles != null)
            {
                wetParticles.Stop();
            }
        }
        
        public void PlayMouthwashedParticles()
        {
            if (mouthwashedParticles != null)
            {
                mouthwashedParticles.Play();
            }
        }
        
        public void StopMouthwashedParticles()
        {
            if (mouthwashedParticles != null)
            {
                mouthwashedParticles.Stop();
            }
        }
        
        public void PlayBorschedParticles()
        {
            if (borschedParticles != null)
            {
                borschedParticles.Play();
            }
        }
        
        public void StopBorschedParticles()
        {
            if (borschedParticles != null)
            {
                borschedParticles.Stop();
            }
        }

        /// <summary>
        /// Like every method above, this one depends only on its own slot, so calling play or stop
        /// on one effect never touches another.
        /// </summary>
        public void PlayTeleportParticles()
        {
            if (teleportParticles != null)
            {
                teleportParticles.Play();
            }
        }
        
        public void StopTeleportParticles()
        {
            if (teleportParticles != null)
            {
                teleportParticles.Stop();
            }
        }
    }
}
