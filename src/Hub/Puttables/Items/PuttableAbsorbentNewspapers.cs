/*
 * Plays the newspapers' absorb animation and sound together when Absorb is called, and keeps no
 * state of its own.
 */
namespace Hub.Puttables.Items
{
    using UnityEngine;

    public class PuttableAbsorbentNewspapers : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private AudioSource absorbSound;

        public void Absorb()
        {
            animator.SetTrigger("Absorb");
            absorbSound.Play();
        }
    }
}
