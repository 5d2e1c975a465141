/*
 * Money lying in the world that shows its amount on a label and, when picked up, is turned into
 * bills in the bag.
 */
using Money;
using TMPro;
using UnityEngine;

namespace Pickupables
{
    public class PickupableMoney : PickupableItem
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;

        private int _moneyAmount;

        public int MoneyAmount
        {
            get => _moneyAmount; 
            set
            {
                _moneyAmount = value;
                // The setter keeps the label text in step with the stored amount. Writing
                // _moneyAmount directly would leave the label stale.
                amountTMP.text = _moneyAmount.ToString();
            }
        }
        [SerializeField]private TMP_Text amountTMP;
        [SerializeField]private GameObject amountLabel;

        private void Awake()
        {
            amountLabel.SetActive(true);
        }

        public override void Interact(GameObject interactor)
        {
            base.Interact(interactor);
            // Pays out the amount in bills, after the base pickup has run.
            moneyManagerSocket.Instance.AddBillsToBag(moneyManagerSocket.Instance.GetBillsFromAmount(_moneyAmount));
        }
    }
}
