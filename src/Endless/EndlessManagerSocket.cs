/*
 * Shared asset slot through which other scripts reach the live endless manager; Instance is reset
 * when the asset is created or destroyed.
 */
using UnityEngine;

namespace Endless
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Endless Manager Socket")]
    public class EndlessManagerSocket : ScriptableObject
    {
        public IEndlessManager Instance { get; set; }

        private void Awake()
        {
            Instance = null;
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
