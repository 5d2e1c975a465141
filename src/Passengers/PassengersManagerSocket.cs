using UnityEngine;

namespace Passengers
{
    /// <summary>
    /// A shared asset through which other objects reach the passengers manager without a scene
    /// reference.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Passengers Manager Socket")]
    public class PassengersManagerSocket : ScriptableObject
    {
        public IPassengersManager Instance { get; set; }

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
