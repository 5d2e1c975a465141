/*
 * Asset holding a fixed price and amount that AmountItem copies when the strategy is assigned to
 * it.
 */
using UnityEngine;

namespace Handing.Shop.SellableItems {
    [CreateAssetMenu(menuName = "Scriptable Objects/Strategies/Sellable Amount Strategy")]
    public class SellableAmountStrategy : ScriptableObject {

        [SerializeField] private int price;
        [SerializeField] private int amount;
        public int Price => price;
        public int Amount => amount;
    }
}
