/*
 * While the spray object is active, each passenger reached through a collider on the passenger
 * layers has its stinky state cleared. The perfumed sound and the PassengersPerfumed counter
 * respond only when that passenger was stinky. The counter is skipped when no stats manager
 * instance is available.
 */
using Passengers;
using UnityEngine;

namespace Handing.Shop.SellableItems.Perfume
{
    public class Perfume : MonoBehaviour
    {
        [SerializeField] private Stats.StatsManagerSocket statsManagerSocket;
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private AudioSource spraySound;
        [SerializeField] private AudioSource perfumedSound;

        private void OnEnable()
        {
            spraySound.Play();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (((1 << other.transform.gameObject.layer) & passengersMask.value) > 0)
            {
                Passenger passenger = other.GetComponentInParent<Passenger>();
                if (passenger != null)
                {
                    if (passenger.IsStinky)
                    {
                        // PlayOneShot lets several passengers perfumed in quick succession each
                        // play the sound without cutting off the previous one.
                        perfumedSound.PlayOneShot(perfumedSound.clip, perfumedSound.volume);
                        if (statsManagerSocket?.Instance != null)
                        {
                            statsManagerSocket.Instance.PassengersPerfumed += 1;
                        }
                    }

                    // This runs for every passenger reached, whether or not it was stinky.
                    passenger.UnsetStinky();
                }
            }
        }
    }
}
