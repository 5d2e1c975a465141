/*
 * Asset referenced by several scene objects, letting each reach the current hub manager through
 * Instance.
 */
using UnityEngine;

namespace Hub{
    [CreateAssetMenu(menuName = "Scriptable Objects/Hub Manager Socket", order = 0)]
    public class HubManagerSocket : ScriptableObject{
        public IHubManager Instance { get; set; }

        private void Awake() => Instance = null;
        private void OnDestroy() => Instance = null;
    }
}
