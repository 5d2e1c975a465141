/*
 * Shared asset that holds the current puttables manager, letting objects reach it by reference;
 * Awake and OnDestroy clear Instance.
 */
namespace Hub.Puttables
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Scriptable Objects/Puttables Manager Socket", order = 0)]
    public class PuttablesManagerSocket : ScriptableObject
    {
        public IPuttablesManager Instance { get; set; }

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
