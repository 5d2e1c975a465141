/*
 * Scriptable asset holding the current IStatsManager so components can reach it; Awake and
 * OnDestroy clear the reference.
 */
using UnityEngine;

namespace Stats
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Stats Manager Socket")]
    public class StatsManagerSocket : ScriptableObject
    {
        public IStatsManager Instance { get; set; }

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
