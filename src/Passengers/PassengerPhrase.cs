/*
 * Holds the phrase a passenger currently says, as a LocalizedString fetched from the localization
 * manager together with a tag. Each setter asks the manager for a phrase for one situation and
 * passes it to DecideByPriority. That method looks up the tag's priority and lets a new phrase
 * replace the current one only when its priority is at least as high. The fight and extra-item
 * setters also save the phrase they replace into a one-slot buffer, and SetBufferPhrase later puts
 * that saved phrase back.
 */
using Localization;
using UnityEngine;
using UnityEngine.Localization;

namespace Passengers
{
    public class PassengerPhrase : MonoBehaviour
    {
        private LocalizedString _phraseLocalizedString;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;
        
        /// <summary>
        /// Read-only view of the phrase that won the last priority check; the setters below are the
        /// only code shown that changes it.
        /// </summary>
        public LocalizedString PhraseLocalizedString => _phraseLocalizedString;
        
        /// <summary>
        /// Holds a single saved phrase. A second buffering call that wins overwrites whatever was
        /// saved before, so only one phrase can be restored.
        /// </summary>
        private LocalizedString _bufferPhrase;
        private string _bufferPhraseTag;
        
        private string _currentPhraseTag;
        /// <summary>
        /// Starting at -1 lets the first phrase win whenever its priority is 0 or more.
        /// </summary>
        private int _currentPriority = -1;
        
        public void SetInitialPhrase(PaymentTypes payingMethod)
        {
            string phraseTag = null;
            LocalizedString localizedString = null;
            // The enum variants are grouped so that valid and invalid forms of one payment type,
            // such as Cash and CashFake, get the same opening line.
            switch (payingMethod)
            {
                case PaymentTypes.Cash:
                case PaymentTypes.CashFake:
                    localizedString = localizationManagerSocket.Instance.GetInitialCashPhrase(out phraseTag);
                    break;
                case PaymentTypes.Card:
                case PaymentTypes.CardInvalid:
                    localizedString = localizationManagerSocket.Instance.GetInitialCardPhrase(out phraseTag);
                    break;
                case PaymentTypes.TravelPassCorrect:
                case PaymentTypes.TravelPassIncorrect:
                    localizedString = localizationManagerSocket.Instance.GetInitialTravelPassPhrase(out phraseTag);
                    break;
                case PaymentTypes.None:
                    localizedString = localizationManagerSocket.Instance.GetInitialNonePhrase(out phraseTag);
                    break;
            }
            
            DecideByPriority(localizedString, phraseTag);
        }
        
        public void SetComplainingPhrase(bool gotTicket, bool gotChange)
        {
            string phraseTag = null;
            LocalizedString localizedString = null;
            // Order matters: the both-missing case must be tested first, or the single checks
            // below would catch it.
            if (!gotTicket && !gotChange) 
            {
                localizedString = localizationManagerSocket.Instance.GetComplainingBothPhrase(out phraseTag);
            }
            else if (!gotTicket)
            {
                localizedString = localizationManagerSocket.Instance.GetComplainingTicketPhrase(out phraseTag);
            }
            else if (!gotChange)
            {
                localizedString = localizationManagerSocket.Instance.GetComplainingChangePhrase(out phraseTag);
            }
            
            DecideByPriority(localizedString, phraseTag);
        }
        
        private void DecideByPriority(LocalizedString localizedString, string phraseTag, bool populateBuffer = false)
        {
            // The >= test lets a phrase replace another of equal priority. For example, with the
            // current priority at 2, a new tag with priority 2 replaces it, but one with priority
            // 1 is dropped and the current phrase stays.
            if (localizationManagerSocket.Instance.PhrasePriorities[phraseTag] >= _currentPriority)
            {
                // The buffer is filled only when the new phrase wins, and it takes the old values
                // before they are overwritten. If no phrase was set yet, the saved phrase is null,
                // and SetBufferPhrase then does nothing.
                if (populateBuffer)
                {
                    _bufferPhrase = _phraseLocalizedString;
                    _bufferPhraseTag = _currentPhraseTag;
                }
                
                _phraseLocalizedString = localizedString;
                _currentPhraseTag = phraseTag;
                _currentPriority = localizationManagerSocket.Instance.PhrasePriorities[phraseTag];
            }
        }

        public void SetStartFightPhrase()
        {
            string phraseTag;
            LocalizedString localizedString = localizationManagerSocket.Instance.GetStartFightPhrase(out phraseTag);
            // Passing true saves the interrupted phrase so that SetBufferPhrase can bring it back.
            DecideByPriority(localizedString, phraseTag, true);
        }

        public void SetStopAdditionalItemPhrase()
        {
            string phraseTag;
            LocalizedString localizedString = localizationManagerSocket.Instance.GetStopAdditionalItemPhrase(out phraseTag);
            DecideByPriority(localizedString, phraseTag, true);
        }

        public void SetComplainValuableTakenPhrase()
        {
            string phraseTag;
            LocalizedString localizedString = localizationManagerSocket.Instance.GetComplainValuableTakenPhrase(out phraseTag);
            DecideByPriority(localizedString, phraseTag);
        }
        
        public void SetComplainDiscontentPhrase()
        {
            string phraseTag;
            LocalizedString localizedString = localizationManagerSocket.Instance.GetComplainDiscontentPhrase(out phraseTag);
            DecideByPriority(localizedString, phraseTag);
        }

        public void SetAlreadyGotEverythingPhrase()
        {
            string phraseTag;
            LocalizedString localizedString = localizationManagerSocket.Instance.GetAlreadyGotEverythingPhrase(out phraseTag);
            DecideByPriority(localizedString, phraseTag);
        }

        public void SetWonFightPhrase()
        {
            string phraseTag;
            LocalizedString localizedString = localizationManagerSocket.Instance.GetWonFightPhrase(out phraseTag);
            DecideByPriority(localizedString, phraseTag);
        }
        
        /// <summary>
        /// Restores the buffered phrase without a priority check, and resets the priority to that
        /// phrase's own value. A lower-priority phrase can therefore take over again after a fight
        /// phrase ends. The buffer is emptied so that the same phrase is restored only once.
        /// </summary>
        public void SetBufferPhrase()
        {
            if (_bufferPhrase == null)
            {
                return;
            }
            _phraseLocalizedString = _bufferPhrase;
            _currentPhraseTag = _bufferPhraseTag;
            _currentPriority = localizationManagerSocket.Instance.PhrasePriorities[_currentPhraseTag];
            _bufferPhrase = null;
            _bufferPhraseTag = null;
        }
    }
}
