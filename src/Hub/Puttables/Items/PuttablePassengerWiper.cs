/*
 * Cleans dirty passengers in the bus. Trigger events keep a list of passengers that are sandy,
 * wet, slippery, mouthwashed or borsched. Each entry starts a single spin, and while the spin
 * lasts, Update clears every flag on each listed passenger and removes them from the list.
 */
namespace Hub.Puttables.Items
{
    using System.Collections;
    using System.Collections.Generic;
    using Passengers;
    using UnityEngine;

    public class PuttablePassengerWiper : MonoBehaviour
    {
        private List<Passenger> _dirtyPassengersNearby = new List<Passenger>();
        [SerializeField] private float timeToSpin;
        private bool _isSpinning;
        [SerializeField] private AudioSource spinSound;
        [SerializeField] private AudioSource cleanSound;

        public void HandlePassengersTriggerEnter(Collider other)
        {
            Passenger passenger = other.GetComponentInParent<Passenger>();
            // A passenger is tracked only if it is in the bus and has at least one of the five
            // dirt flags.
            if (passenger == null || !passenger.IsInBus || (
                    !passenger.IsSandy &&
                    !passenger.IsWet &&
                    !passenger.IsSlippery &&
                    !passenger.IsMouthwashed &&
                    !passenger.IsBorsched
                ))
            {
                return;
            }

            if (!_dirtyPassengersNearby.Contains(passenger))
            {
                _dirtyPassengersNearby.Add(passenger);
            }

            if (_dirtyPassengersNearby.Count > 0)
            {
                // Every qualifying entry requests a spin. SpinOnce exits at once if a spin is
                // already running, so spins never overlap.
                StartCoroutine(SpinOnce());
            }
        }

        public void HandlePassengersTriggerExit(Collider other)
        {
            Passenger passenger = other.GetComponentInParent<Passenger>();
            if (passenger == null)
            {
                return;
            }

            // A passenger that leaves before being cleaned is dropped and will not be cleaned.
            if (_dirtyPassengersNearby.Contains(passenger))
            {
                _dirtyPassengersNearby.Remove(passenger);
            }
        }

        private void Update()
        {
            if (!_isSpinning)
            {
                return;
            }

            // Each step removes index i and then decrements i, so the loop always reads index 0.
            // It ends with the list empty and plays the clean sound once per passenger.
            for (int i = 0; i < _dirtyPassengersNearby.Count; i++)
            {
                Passenger dirtyPassenger = _dirtyPassengersNearby[i];
                dirtyPassenger.UnsetSandy();
                dirtyPassenger.UnsetSlippery();
                dirtyPassenger.UnsetWet();
                dirtyPassenger.UnsetMouthwashed();
                dirtyPassenger.UnsetBorsched();

                _dirtyPassengersNearby.RemoveAt(i);
                i--;
                cleanSound.Play();
            }
        }

        private IEnumerator SpinOnce()
        {
            if (_isSpinning)
            {
                yield break;
            }

            spinSound.Play();
            _isSpinning = true;

            var elapsedTime = 0f;
            while (elapsedTime < timeToSpin)
            {
                // Each frame turns the wiper by 360 · dt / timeToSpin degrees, which adds up to
                // about one full turn. With timeToSpin 2 and dt 0.02, each frame turns it 3.6°.
                transform.Rotate(Vector3.up, 360 * Time.deltaTime / timeToSpin);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            _isSpinning = false;
        }
    }
}
