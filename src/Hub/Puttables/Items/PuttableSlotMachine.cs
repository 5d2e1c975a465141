/*
 * Runs a three-reel slot machine. Interact decides win or loss up front from winChance, then
 * SpinSlots turns the reels one after another, and each SpinSlot stops its reel on a face chosen
 * to match or miss the first reel. Each reel has eight faces 45 degrees apart, and the three
 * stored indices record the face each reel shows so the next spin is measured from it. After the
 * third reel stops, a win spawns a random prize and pushes it out, while a loss only plays a
 * sound.
 */
using System.Collections;
using Pickupables;
using UnityEngine;
using Utils;

namespace Hub.Puttables.Items
{
    public class PuttableSlotMachine : MonoBehaviour, IInteractable
    {
        [SerializeField] private Animator animator;
        
        [SerializeField] private float winChance;
        [SerializeField] private PickupableItem[] prizes;
        [SerializeField] private Transform spawnPrizeLocation;
        [SerializeField] private float prizeAppearForce;
        
        [SerializeField] private int moneyAmountMinPrize;
        [SerializeField] private int moneyAmountMaxPrize;
        [SerializeField] private int valuablesCostMultiplier;
        
        [SerializeField] private GameObject firstSlot;
        [SerializeField] private GameObject secondSlot;
        [SerializeField] private GameObject thirdSlot;
        private int _firstCurrentIndex = 0;
        private int _secondCurrentIndex = 0;
        private int _thirdCurrentIndex = 0;
        
        [SerializeField] private float minSpinSpeed;
        [SerializeField] private float maxSpinSpeed;
        
        [SerializeField] private AudioSource startMachineSound;
        [SerializeField] private AudioSource slotStopSound;
        [SerializeField] private AudioSource winSound;
        [SerializeField] private AudioSource loseSound;
        [SerializeField] private int interactCost;
        
        /// <summary>
        /// Cleared for the whole spin so repeated Interact calls cannot start overlapping spins.
        /// </summary>
        private bool _isInteractable = true;
        public bool IsInteractable => _isInteractable;
        public int InteractCost => interactCost;
        public bool IsHold => false;
        public float HoldTime => 0f;

        public void Interact(GameObject player)
        {
            if (!_isInteractable) return;
            
            startMachineSound.Play();
            animator.SetTrigger("Play");
            // Random.value lies between 0 and 1, so winChance acts as a probability: 0.25 wins
            // about one spin in four.
            bool isWin = Random.value < winChance;
            StartCoroutine(SpinSlots(isWin));
        }

        private IEnumerator SpinSlots(bool isWin)
        {
            _isInteractable = false;
            // Each reel waits for the previous one, because reels two and three read
            // _firstCurrentIndex, which is only updated when reel one finishes.
            yield return StartCoroutine(SpinSlot(firstSlot,1, isWin));
            yield return StartCoroutine(SpinSlot(secondSlot, 2, isWin));
            yield return StartCoroutine(SpinSlot(thirdSlot, 3, isWin));
            _isInteractable = true;
            
            if (isWin)
            {
                winSound.Play();
                int prizeIndex = Random.Range(0, prizes.Length);
                var newItem = Instantiate(prizes[prizeIndex], spawnPrizeLocation.position, Quaternion.identity);
                // Money prizes get an amount from the minimum up to but not including the maximum,
                // since the int overload of Random.Range excludes its upper bound; other prizes
                // have their cost multiplied.
                if (newItem is PickupableMoney)
                {
                    (newItem as PickupableMoney).MoneyAmount = Random.Range(moneyAmountMinPrize, moneyAmountMaxPrize);
                }
                else
                {
                    (newItem as ValuablePickupableItem).Cost *= valuablesCostMultiplier;
                }
                newItem.ApplyForce(prizeAppearForce * spawnPrizeLocation.forward);
                SteamManager.Instance.IncreaseStat("SLOT_MACHINE_WINS", 1);
            }
            else
            {
                loseSound.Play();
            }
        }

        private IEnumerator SpinSlot(GameObject slot, int slotIndex, bool isWin)
        {
            float spinSpeed = Random.Range(minSpinSpeed, maxSpinSpeed);

            int currentPredictionIndex = -1;
            switch (slotIndex)
            {
                case 1:
                    currentPredictionIndex = _firstCurrentIndex;
                    break;
                case 2:
                    currentPredictionIndex = _secondCurrentIndex;
                    break;
                case 3:
                    currentPredictionIndex = _thirdCurrentIndex;
                    break;
            }
            
            int resultIndex;
            if (slotIndex == 1)
            {
                // Reel one lands on any of the eight faces; on a loss, reels two and three each
                // pick a face other than it, so a loss never shows three equal faces.
                resultIndex = Random.Range(0, 8);
            }
            else if (isWin)
            {
                resultIndex = _firstCurrentIndex;
            }
            else
            {
                do
                {
                    resultIndex = Random.Range(0, 8);
                } while (resultIndex == _firstCurrentIndex);
            }
            
            // Turns from the current face to the result plus one or two full turns. For example,
            // current 6 and result 2 with one turn gives 90 + 360 - 270 = 180 degrees. The amount
            // is always positive, at least 45 degrees.
            float rotationAmount = 45 * resultIndex + 360 * Random.Range(1, 3) - 45 * currentPredictionIndex;
            float rotatedAmount = 0f;

            while (rotatedAmount < rotationAmount)
            {
                float rotationStep = spinSpeed * Time.deltaTime;
                // Clamping the last step stops the reel exactly on the target angle, so the face
                // arithmetic of the next spin stays aligned.
                rotationStep = Mathf.Min(rotationStep, rotationAmount - rotatedAmount);
                slot.transform.Rotate(rotationStep, 0f, 0f);
                rotatedAmount += rotationStep;
                yield return null;
            }
            
            switch (slotIndex)
            {
                case 1:
                    _firstCurrentIndex = resultIndex;
                    break;
                case 2:
                    _secondCurrentIndex = resultIndex;
                    break;
                case 3:
                    _thirdCurrentIndex = resultIndex;
                    break;
            }
            
            slotStopSound.Play();
        }
    }
}
