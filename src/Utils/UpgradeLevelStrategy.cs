using UnityEngine;

namespace Utils
{
    /// <summary>
    /// One level of a shop upgrade: what it costs and which level number it shows.
    /// </summary>
    public abstract class UpgradeLevelStrategy : ScriptableObject
    {
        [SerializeField] private int price;
        [SerializeField] private int levelNumber;

        public int Price => price;
        public int LevelNumber => levelNumber;
    }
}
