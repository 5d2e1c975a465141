using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// A shared asset through which other objects reach the controller manager without a scene
    /// reference.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Controller Manager Socket")]
    public class ControllerManagerSocket : ScriptableObject
    {
        public IControllerManager Instance { get; set; }

        /// <summary>
        /// Clears the reference when the asset is loaded or destroyed, so a previous scene's
        /// manager is not left behind.
        /// </summary>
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
