using UnityEngine;

namespace Passengers
{
    /// <summary>
    /// One AudioSource per passenger sound, set in the Inspector. Unassigned sources are skipped.
    /// </summary>
    public class PassengerSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource getHitSound;
        [SerializeField] private AudioSource passOutSound;
        [SerializeField] private AudioSource standUpSound;
        [SerializeField] private AudioSource pickedUpSound;
        [SerializeField] private AudioSource letGoSound;
        [SerializeField] private AudioSource ragdollBoneHitWeakSound;
        [SerializeField] private AudioSource ragdollBoneHitMediumSound;
        [SerializeField] private AudioSource ragdollBoneHitStrongSound;

        public void PlayInteractSound() => Play(interactSound);
        public void PlayGetHitSound() => Play(getHitSound);
        public void PlayPassOutSound() => Play(passOutSound);
        public void PlayStandUpSound() => Play(standUpSound);
        public void PlayPickedUpSound() => Play(pickedUpSound);
        public void PlayLetGoSound() => Play(letGoSound);
        public void PlayRagdollBoneHitWeakSound() => Play(ragdollBoneHitWeakSound);
        public void PlayRagdollBoneHitMediumSound() => Play(ragdollBoneHitMediumSound);
        public void PlayRagdollBoneHitStrongSound() => Play(ragdollBoneHitStrongSound);

        private static void Play(AudioSource source)
        {
            if (source)
            {
                source.Play();
            }
        }
    }
}
