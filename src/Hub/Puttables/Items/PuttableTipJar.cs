/*
 * Collects random tips from passengers who pass through its trigger while in the bus, keeps the
 * total, and pays it into the money bag when interacted with. The displayed money objects are
 * refreshed after each tip and each withdrawal.
 */
using System.Collections;
using System.Collections.Generic;
using Money;
using Passengers;
using UnityEngine;
using Utils;

namespace Hub.Puttables.Items
{
    public class PuttableTipJar : MonoBehaviour, IInteractable
    {
        [SerializeField] private MoneyManagerSocket moneyManagerSocket;
        
        private int _moneyInside = 0;
        [SerializeField] private AudioSource leaveTipSound;
        [SerializeField] private AudioSource takeMoneySound;
        
        [SerializeField] private float leaveTipChance;
        [SerializeField] private int minTipAmount;
        [SerializeField] private int maxTipAmount;
        
        [SerializeField] private List<GameObject> moneyObjects;
        [SerializeField] private int moneyObjectStep;
        
        public bool IsInteractable => _moneyInside > 0;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0f;

        public void HandlePassengersTriggerEnter(Collider other)
        {
            Passenger passenger = other.GetComponent<Passenger>();
            if (passenger == null || !passenger.IsInBus) return;

            if (Random.value < leaveTipChance)
            {
                // The maximum is raised by one because the int overload of Random.Range excludes
                // its upper bound, so both limits are possible tip amounts.
                int tipAmount = Random.Range(minTipAmount, maxTipAmount + 1);
                StartCoroutine(WaitUntilInBusAndLeaveTip(passenger, tipAmount));
            }
        }

        private IEnumerator WaitUntilInBusAndLeaveTip(Passenger passenger, int tipAmount)
        {
            // Waits until the passenger reports being in the bus before adding the tip.
            yield return new WaitUntil(() => passenger.IsInBus);
            leaveTipSound.Play();
            _moneyInside += tipAmount;
            StartCoroutine(UpdateMoneyObjects());
        }

        public void Interact(GameObject interactor)
        {
            if (!IsInteractable) return;
            if (_moneyInside <= 0) return;

            // The achievement checks the amount taken in one withdrawal, not a running total.
            if (_moneyInside >= 200)
            {
                SteamManager.Instance.UnlockAchievement("ACH_TAKE_TIPS_200_ONCE");
            }

            takeMoneySound.Play();
            moneyManagerSocket.Instance.AddBillsToBag(moneyManagerSocket.Instance.GetBillsFromAmount(_moneyInside, false), null, null);
            _moneyInside = 0;
            StartCoroutine(UpdateMoneyObjects());
        }
        
        private IEnumerator UpdateMoneyObjects()
        {
            yield return new WaitForSeconds(0f);
            moneyObjects[0].SetActive(_moneyInside > 0); // 0 - boxwithmoney
            // Number of stack objects to show: with moneyObjectStep 50 and 120 inside, 120 / 50 =
            // 2, so only index 1 is shown; below one step, only the box at index 0 appears.
            int enabled = Mathf.Clamp(_moneyInside / moneyObjectStep, 0, moneyObjects.Count);
            for (int i = 1; i < moneyObjects.Count; i++) // starts from 1 as 0 don't have value
            {
                moneyObjects[i].SetActive(i < enabled);
            }
        }
    }
}
