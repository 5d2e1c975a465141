/*
 * Sellable item whose price and shown amount come from an assigned amount strategy.
 */
using TMPro;
using UnityEngine;

namespace Handing.Shop.SellableItems {
    public abstract class AmountItem : SellableItem {

        public SellableAmountStrategy AmountStrategy {
            // Write-only. Each assignment copies the strategy's price into _price, replacing
            // initialPrice, and prints its amount.
            set {
                amountStrategy = value;
                OnStrategySet();
            }
        }

        protected SellableAmountStrategy amountStrategy;
        [SerializeField] private TMP_Text amountTMP;

        protected virtual void OnStrategySet() {
            _price = amountStrategy.Price;
            amountTMP.text = amountStrategy.Amount.ToString();
        }
    }
}
