/*
 * While the wipe object is active, its sound plays, and every passenger reached through a collider
 * on the passenger layers is cleared of all five dirty states.
 */
using Passengers;
using UnityEngine;

namespace Handing.Shop.SellableItems.Perfume
{
    public class Wipe : MonoBehaviour
    {
        [SerializeField] private Stats.StatsManagerSocket statsManagerSocket;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private AudioSource wipeSound;
        [SerializeField] private AudioSource wipedSound;

        private void OnEnable()
        {
            wipeSound.Play();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (((1 << other.transform.gameObject.layer) & passengersMask.value) > 0)
            {
                Passenger passenger = other.GetComponentInParent<Passenger>();
                if (passenger != null)
                {
                    // Any one of the five states is enough. A passenger with several of them still
                    // gives one sound and adds only 1 to PassengersWiped.
                    if (passenger.IsSlippery || passenger.IsSandy || passenger.IsWet || passenger.IsMouthwashed || passenger.IsBorsched)
                    {
                        wipedSound.PlayOneShot(wipedSound.clip, wipedSound.volume);
                        if (statsManagerSocket?.Instance != null)
                        {
                            statsManagerSocket.Instance.PassengersWiped += 1;
                        }
                    }

                    // All five resets run for every passenger reached, whether or not any state
                    // was set.
                    passenger.UnsetSlippery();
                    passenger.UnsetSandy();
                    passenger.UnsetWet();
                    passenger.UnsetMouthwashed();
                    passenger.UnsetBorsched();
                    
                }
            }
        }

        /// <summary>
        /// Stops the wipe sound as soon as the object is deactivated.
        /// </summary>
        private void OnDisable()
        {
            wipeSound.Stop();
        }
    }
}
