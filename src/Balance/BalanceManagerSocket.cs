using UnityEngine;

namespace Balance
{
    /// <summary>
    /// A shared asset through which other objects reach the balance manager without a scene
    /// reference.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Balance Manager Socket")]
    public class BalanceManagerSocket : ScriptableObject
    {
        public IBalanceManager Instance { get; set; }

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
