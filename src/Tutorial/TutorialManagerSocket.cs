/*
 * Shared asset through which sequence assets reach the scene's ITutorialManager; Instance is
 * cleared when the asset awakes or is destroyed.
 */
using UnityEngine;

namespace Tutorial
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Manager Socket")]
    public class TutorialManagerSocket : ScriptableObject
    {
        public ITutorialManager Instance { get; set; }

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
