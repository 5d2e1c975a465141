/*
 * Sellable upgrade whose price and shown level number come from the level strategy assigned to it.
 */
using TMPro;
using UnityEngine;
using Utils;

namespace Handing.Shop.SellableItems {
    public abstract class UpgradeItem<T> : SellableItem where T : UpgradeLevelStrategy {

        public T LevelStrategy {
            set {
                _levelStrategy = value;
                OnStrategySet();
            }
        }
        /// <summary>
        /// Only stored for subclasses; unlike LevelStrategy, it updates neither the price nor the
        /// text.
        /// </summary>
        public T PrevLevelStrategy {
            set {
                _prevLevelStrategy = value;
            }
        }

        protected T _levelStrategy;
        protected T _prevLevelStrategy;
        [SerializeField] private TMP_Text upgradeTMP;

        protected virtual void OnStrategySet() {
            _price = _levelStrategy.Price;
            upgradeTMP.text = _levelStrategy.LevelNumber.ToString();
        }
    }
}
