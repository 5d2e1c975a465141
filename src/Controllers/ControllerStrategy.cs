using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// One inspector level; the last stop of a route gets the max-level one.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Strategies/Controller Strategy", order = 0)]
    public class ControllerStrategy : ScriptableObject
    {
        [SerializeField] private float maxHealth;

        public float MaxHealth => maxHealth;
    }
}
