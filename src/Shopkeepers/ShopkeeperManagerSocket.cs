using UnityEngine;

namespace Shopkeepers
{
    /// <summary>
    /// A shared asset through which other objects reach the shopkeeper manager without a scene
    /// reference.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Shopkeeper Manager Socket")]
    public class ShopkeeperManagerSocket : ScriptableObject
    {
        public IShopkeeperManager Instance { get; set; }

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
