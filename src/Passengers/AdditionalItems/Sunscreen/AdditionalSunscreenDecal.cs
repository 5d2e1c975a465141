/*
 * A sunscreen puddle that marks a passenger entering it on an npcsMask layer as slippery, playing
 * a sound only when that state changes, and then always runs the base speed-modifying trigger
 * logic.
 */
using Utils;
using UnityEngine;

namespace Passengers.AdditionalItems.Sunscreen
{
    public class AdditionalSunscreenDecal : SpeedModifyingDecal
    {
        [SerializeField] private AudioSource becomeSlipperySound;

        public override void OnTriggerEnter(Collider other)
        {
            if ((npcsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                // Looks for the Passenger component on the entered collider itself, not on its
                // parents.
                Passenger otherPassenger = other.GetComponent<Passenger>();
                if (otherPassenger != null)
                {
                    if (!otherPassenger.IsSlippery)
                    {
                        otherPassenger.SetSlippery();

                        becomeSlipperySound.Play();
                    }
                }
            }

            base.OnTriggerEnter(other);
        }
    }
}
