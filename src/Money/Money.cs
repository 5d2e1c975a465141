/*
 * Declares the money manager contract and BillsAmount, a serializable pairing of a bill with a
 * count. The manager holds a total, a ticket cost, every bill keyed by an int and the player's
 * bill counts. It adds and deducts money with an optional localized description and numbers to put
 * into it, splits an amount into bills, optionally randomized, checks whether an amount can be
 * paid and whether the money goal was met, and plays a steal animation as a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Money
{
    [Serializable]
    public struct BillsAmount
    {
        public Bill Bill;
        public int Amount;
    }
    
    public interface IMoneyManager
    {
        int TotalAmount { get; }
        int TicketCost { get; set; }
        
        System.Collections.Generic.Dictionary<int, Bill> AllBills { get; }
        int MaxBillValue { get; }
        
        System.Collections.Generic.Dictionary<Bill, int> PlayerBills { get; }
        
        void SetInitialBillsAmounts();
        void SetMaxBillsAmounts();
        void AddBillsToBag(System.Collections.Generic.List<Bill> bills, LocalizedString actionDescriptionLocalizedString = null, string[] numbersToPut = null);
        void DeductAmountFromBag(int amount, LocalizedString actionDescriptionLocalizedString = null, string[] numbersToPut = null);
        void AddMoneyEarned(int amount);
        void AddBillsToKuliok(System.Collections.Generic.List<Bill> bills);
        void DeductRuleViolatorsPenalty();
        System.Collections.Generic.List<Bill> GetBillsFromAmount(int amount, bool randomize = false);
        bool HasEnoughMoney(int amount);
        bool WasMoneyGoalAchieved();
        IEnumerator PlayStealImageAnimation();
        
        int MoneyGoal { get; }
    }
}
