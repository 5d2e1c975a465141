using System;
using System.Collections.Generic;
using Money;
using UnityEngine;
using Utils.OutlinedObject;

namespace Bag
{
    /// <summary>
    /// The player's money bag in bag view: one pocket per bill denomination, each holding a count.
    /// Pockets hand single bills to the hand; bills dropped onto the outlined bag go back into the
    /// pockets. Every count the bag changes itself is reported through OnBillsUpdated, so the money
    /// manager can mirror it; counts set from outside are not reported back.
    /// </summary>
    public class BagUnit : MonoBehaviour
    {
        [SerializeField] private BagPocket[] pockets = new BagPocket[0];
        /// <summary>
        /// Drop target for bills and bought items; callers switch it on only while something droppable
        /// is in the hand.
        /// </summary>
        [SerializeField] private BoxCollider boxCollider;
        [SerializeField] private OutlineOnMouseOver outlineOnMouseOver;
        [SerializeField] private Renderer bagRenderer;

        private readonly Dictionary<Bill, int> _amounts = new();

        public event Action<Bill, int> OnBillsUpdated;

        public BoxCollider BoxCollider => boxCollider;
        public Renderer BagRenderer => bagRenderer;
        public bool IsOutlined => outlineOnMouseOver.IsOutlined;
        /// <summary>
        /// While set, the pockets don't hand out bills (the hand holds something else).
        /// </summary>
        public bool ForbidPocketsInteraction { get; set; }

        /// <summary>
        /// Replaces every count; denominations missing from the dictionary become 0.
        /// </summary>
        public void SetBillsAmounts(Dictionary<Bill, int> amounts)
        {
            _amounts.Clear();
            foreach (var pair in amounts)
                _amounts[pair.Key] = pair.Value;

            foreach (var pocket in pockets)
                pocket.SetAmount(GetAmount(pocket.Bill));
        }

        public void SetBillAmount(Bill bill, int amount)
        {
            _amounts[bill] = amount;
            RenderPocket(bill);
        }

        /// <summary>
        /// Puts each bill into its pocket, one count per bill.
        /// </summary>
        public void AddToPockets(List<Bill> bills)
        {
            foreach (var bill in bills)
            {
                _amounts[bill] = GetAmount(bill) + 1;
                RenderPocket(bill);
                OnBillsUpdated?.Invoke(bill, _amounts[bill]);
            }
        }

        /// <summary>
        /// Takes one bill of this denomination out of its pocket. Returns false, changing nothing,
        /// when the bag holds none of it.
        /// </summary>
        public bool TakeBill(Bill bill)
        {
            var amount = GetAmount(bill);
            if (amount <= 0)
                return false;

            _amounts[bill] = amount - 1;
            RenderPocket(bill);
            OnBillsUpdated?.Invoke(bill, amount - 1);
            return true;
        }

        public int GetAmount(Bill bill) => _amounts.TryGetValue(bill, out var amount) ? amount : 0;

        public void TurnOnColliders()
        {
            foreach (var pocket in pockets)
                pocket.TurnOnCollider();
        }

        /// <summary>
        /// Only the pockets: the drop collider keeps its state, because callers read it to tell
        /// whether cash was dropped onto the bag.
        /// </summary>
        public void TurnOffColliders()
        {
            TurnOffPocketsColliders();
        }

        public void TurnOffPocketsColliders()
        {
            foreach (var pocket in pockets)
                pocket.TurnOffCollider();
        }

        public void TurnOnOulineOnMouseOver()
        {
            outlineOnMouseOver.enabled = true;
        }

        public void TurnOffOulineOnMouseOver()
        {
            outlineOnMouseOver.enabled = false;
        }

        private void RenderPocket(Bill bill)
        {
            foreach (var pocket in pockets)
            {
                if (pocket.Bill == bill)
                    pocket.SetAmount(_amounts[bill]);
            }
        }
    }
}
