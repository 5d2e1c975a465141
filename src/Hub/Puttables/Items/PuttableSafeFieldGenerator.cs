/*
 * Marks passengers who are in the bus as immune while they are inside this generator's trigger,
 * and clears the mark when they leave, playing a sound on each change. Colliders without a
 * Passenger, or passengers not in the bus, are ignored on both enter and exit.
 */
using Passengers;
using UnityEngine;

namespace Hub.Puttables.Items
{
    public class PuttableSafeFieldGenerator : MonoBehaviour
    {
        [SerializeField] private AudioSource enterSound;
        [SerializeField] private AudioSource exitSound;
    
        public void HandlePassengersTriggerEnter(Collider other)
        {
            Passenger passenger = other.GetComponent<Passenger>();
            if (passenger == null || !passenger.IsInBus) return;
            passenger.IsImmuned = true;
            enterSound.Play();
        }
        
        public void HandlePassengersTriggerExit(Collider other)
        {
            Passenger passenger = other.GetComponent<Passenger>();
            if (passenger == null || !passenger.IsInBus) return;
            passenger.IsImmuned = false;
            exitSound.Play();
        }
    }
}
