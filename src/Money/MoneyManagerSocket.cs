/*
 * Shared asset through which other objects reach the current money manager. MoneyManager.Awake
 * fills Instance, and Awake and OnDestroy here clear it.
 */
using UnityEngine;

namespace Money
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Money Manager Socket")]
    public class MoneyManagerSocket : ScriptableObject
    {
        public IMoneyManager Instance { get; set; }
        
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
