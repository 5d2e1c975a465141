/*
 * A ScriptableObject that holds the current game-end manager for other scene objects, cleared on
 * Awake and OnDestroy.
 */
using UnityEngine;

namespace GameEnd
{
    [CreateAssetMenu(menuName = "Scriptable Objects/GameEnd Manager Socket", order = 0)]
    public class GameEndManagerSocket : ScriptableObject
    {
        public IGameEndManager Instance { get; set; }
        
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
