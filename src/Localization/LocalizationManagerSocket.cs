/*
 * Holds one shared ILocalizationManager reference in an asset; LocalizationManager assigns itself
 * to Instance in its Awake, and other code reads it from there.
 */
using Localization;
using UnityEngine;

namespace Localization
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Localization Manager Socket")]
    public class LocalizationManagerSocket : ScriptableObject
    {
        public ILocalizationManager Instance { get; set; }

        private void Awake()
        {
            // Instance stays null until a LocalizationManager assigns itself.
            Instance = null;
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
