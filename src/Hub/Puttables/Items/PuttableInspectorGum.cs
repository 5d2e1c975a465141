/*
 * Slows a given controller AI by a fixed factor, or restores its speed. The IsSlowedDown check
 * makes each call act, and play the sound, only when the state actually changes. Repeated calls do
 * nothing.
 */
namespace Hub.Puttables.Items
{
    using Controllers;
    using UnityEngine;
    
    public class PuttableInspectorGum : MonoBehaviour
    {
        [SerializeField] private AudioSource slowSound;
        [SerializeField] private float slowDownFactor;
        
        public void SlowDownController(ControllerAI controllerAI)
        {
            if (controllerAI.IsSlowedDown)
            {
                return;
            }
            slowSound.Play();
            controllerAI.SlowDown(slowDownFactor);
        }
        
        public void ResetControllerSpeed(ControllerAI controllerAI)
        {
            if (!controllerAI.IsSlowedDown)
            {
                return;
            }
            slowSound.Play();
            controllerAI.ResetSlowDown();
        }
    }
}
