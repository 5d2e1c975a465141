using UnityEngine;

namespace Shopkeepers
{
    /// <summary>
    /// Sound hooks of the shopkeeper.
    /// </summary>
    public class ShopkeeperSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource hmmSound;
        [SerializeField] private AudioSource shrinkSound;

        public void PlayInteractSound() => interactSound.Play();
        public void PlayHmmSound() => hmmSound.Play();
        public void PlayShrinkSound() => shrinkSound.Play();
    }
}
