/*
 * Holds one AudioSource per decorating event and plays it on request; DecoratingController
 * subscribes these methods to the puttables manager's choose, put, remove and failed-put events.
 */
using UnityEngine;

namespace Decorating
{
    public class DecoratingSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource choosePuttableSound;
        [SerializeField] private AudioSource putPuttableSound;
        [SerializeField] private AudioSource removePuttableSound;
        [SerializeField] private AudioSource unableToPutPuttableSound;
        
        public void PlayChoosePuttableSound() => choosePuttableSound.Play();
        public void PlayPutPuttableSound() => putPuttableSound.Play();
        public void PlayRemovePuttableSound() => removePuttableSound.Play();
        public void PlayUnableToPutPuttableSound() => unableToPutPuttableSound.Play();
    }
}
