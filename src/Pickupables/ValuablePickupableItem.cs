/*
 * A valuable whose price is rolled once on Awake and shown on a label. Taking it marks it as
 * taken, pays the price into Kuliok as bills and adds the price to a Steam stat.
 */
using Balance;
using Money;
using TMPro;
using UnityEngine;

namespace Pickupables
{
    public class ValuablePickupableItem : PickupableItem
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        [SerializeField] private BalanceManagerSocket balanceManagerSocket;
        [SerializeField] private int minPossibleCost;
        [SerializeField] private int maxPossibleCost;
        private int _cost;
        public int Cost
        {
            get => _cost; 
            set
            {
                _cost = value;
                costTMP.text = _cost.ToString();
            }
        }
        [SerializeField] private float takeDiscontentIncrement;
        public float TakeDiscontentIncrement => takeDiscontentIncrement;
        [SerializeField]private TMP_Text costTMP;
        [SerializeField]private GameObject costLabel;
        private bool _isTaken;
        public bool IsTaken => _isTaken;

        private void Awake()
        {
            // Unity's integer Random.Range leaves out the max value. The roll is scaled by the
            // lucky-charm multiplier and then rounded. For example, with a range of 10 to 20, a
            // roll of 13 and a multiplier of 1.2, the cost is 15.6, which rounds to 16.
            _cost = Mathf.RoundToInt(Random.Range(minPossibleCost, maxPossibleCost) * balanceManagerSocket.Instance.LuckyCharmLevelStrategy.ValuablePickupableCostMultiplier);
            costLabel.SetActive(true);
            // _cost is set directly here, so the label text is written by hand instead of through
            // the Cost setter.
            costTMP.text = _cost.ToString();
        }

        public override void Interact(GameObject interactor)
        {
            // _isTaken is set before base.Interact runs.
            _isTaken = true;
            base.Interact(interactor);
            moneyManagerSocket.Instance.AddBillsToKuliok(moneyManagerSocket.Instance.GetBillsFromAmount(_cost));
            
            // The Steam stat grows by the item's cost, not by one per item.
            SteamManager.Instance.IncreaseStat("VALUABLES_STOLEN_MONEY", _cost);
        }
    }
}
