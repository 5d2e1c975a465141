/*
 * Holds one AudioSource for each hand, bag, passenger and shop action, with a parameterless method
 * per source that plays it. The matching signature lets HandController attach the seven
 * add-to-hand methods directly to its Action events in Start. The give, put, scan, buy,
 * not-enough-money and sell methods are not referenced in HandController.
 */
using UnityEngine;

namespace Handing
{
    public class HandingSounds : MonoBehaviour
    {
        /// <summary>
        /// Played when an item enters the hand.
        /// </summary>
        [SerializeField] private AudioSource addCashToHandSound;
        [SerializeField] private AudioSource addTicketsToHandSound;
        [SerializeField] private AudioSource addPOSToHandSound;
        [SerializeField] private AudioSource addTravelPassToHandSound;
        [SerializeField] private AudioSource addMagnifyingGlassToHandSound;
        
        /// <summary>
        /// Played when cash or tickets leave the hand to the bag or a passenger.
        /// </summary>
        [SerializeField] private AudioSource putCashIntoBagSound;
        [SerializeField] private AudioSource giveCashToPassengerSound;
        [SerializeField] private AudioSource giveTicketsToPassengerSound;
        [SerializeField] private AudioSource giveTravelPassToPassengerSound;
        
        /// <summary>
        /// Success and failure sounds for POS scans.
        /// </summary>
        [SerializeField] private AudioSource scanWithPOSSound;
        [SerializeField] private AudioSource scanWithPOSFailSound;
        
        /// <summary>
        /// Shop purchase, refusal and bagging sounds.
        /// </summary>
        [SerializeField] private AudioSource buySellableItemSound;
        [SerializeField] private AudioSource notEnoughMoneySound;
        [SerializeField] private AudioSource putSellableItemIntoBagSound;
        [SerializeField] private AudioSource addSellableItemToHandSound;
        
        [SerializeField] private AudioSource addKuliokContentToHandSound;
        [SerializeField] private AudioSource sellKuliokContentSound;

        /// <summary>
        /// AudioSource.Play restarts the clip if it is already playing, so rapid repeats cut off
        /// rather than overlap.
        /// </summary>
        public void PlayAddCashToHandSound() => addCashToHandSound.Play();
        public void PlayAddTicketsToHandSound() => addTicketsToHandSound.Play();
        public void PlayAddPOSToHandSound() => addPOSToHandSound.Play();
        public void PlayAddTravelPassToHandSound() => addTravelPassToHandSound.Play();
        public void PlayAddMagnifyingGlassToHandSound() => addMagnifyingGlassToHandSound.Play();
        public void PlayPutCashIntoBagSound() => putCashIntoBagSound.Play();
        public void PlayGiveCashToPassengerSound() => giveCashToPassengerSound.Play();
        public void PlayGiveTicketsToPassengerSound() => giveTicketsToPassengerSound.Play();
        public void PlayGiveTravelPassToPassengerSound() => giveTravelPassToPassengerSound.Play();
        public void PlayScanWithPOSSound() => scanWithPOSSound.Play();
        public void PlayScanWithPOSFailSound() => scanWithPOSFailSound.Play();
        public void PlayBuySellableItemSound() => buySellableItemSound.Play();
        public void PlayNotEnoughMoneySound() => notEnoughMoneySound.Play();
        public void PlayPutSellableItemIntoBagSound() => putSellableItemIntoBagSound.Play();
        public void PlayAddSellableItemToHandSound() => addSellableItemToHandSound.Play();
        public void PlayAddKuliokContentToHandSound() => addKuliokContentToHandSound.Play();
        public void PlaySellKuliokContentSound() => sellKuliokContentSound.Play();
    }
}
