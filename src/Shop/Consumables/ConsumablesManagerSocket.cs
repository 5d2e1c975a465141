/*
 * A ScriptableObject asset through which scene objects reach the consumables manager. The manager
 * sets Instance, and the asset clears it on Awake and OnDestroy.
 */
using UnityEngine;

namespace Shop.Consumables
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Consumables Manager Socket")]
    public class ConsumablesManagerSocket : ScriptableObject
    {
        public IConsumablesManager Instance { get; set; }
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
