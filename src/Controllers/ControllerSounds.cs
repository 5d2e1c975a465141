using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// Sound hooks of the ticket inspector.
    /// </summary>
    public class ControllerSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource getHitSound;
        [SerializeField] private AudioSource leaveBusSound;
        [SerializeField] private AudioSource shrinkSound;

        public void PlayGetHitSound() => getHitSound.Play();
        public void PlayLeaveBusSound() => leaveBusSound.Play();
        public void PlayShrinkSound() => shrinkSound.Play();
    }
}
