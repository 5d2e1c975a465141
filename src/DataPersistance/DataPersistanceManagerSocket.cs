/*
 * An asset slot that scene objects share to reach the live persistence manager; Instance is
 * cleared when the asset is created or destroyed.
 */
using UnityEngine;

namespace DataPersistance
{
    [CreateAssetMenu(menuName = "Scriptable Objects/DataPersistance Manager Socket")]
    public class DataPersistanceManagerSocket : ScriptableObject
    {
        public IDataPersistanceManager Instance { get; set; }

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
