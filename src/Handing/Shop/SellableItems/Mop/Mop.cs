/*
 * Plays the sweep sound for as long as the mop object is active, starting it on enable and
 * stopping it on disable.
 */
using Fight;
using UnityEngine;

namespace Handing.Shop.SellableItems.Mop
{
    public class Mop : MonoBehaviour
    {
        [SerializeField] private AudioSource sweepSound;
        private void OnEnable()
        {
            sweepSound.Play();
        }
        
        private void OnDisable()
        {
            sweepSound.Stop();
        }
    }
}
