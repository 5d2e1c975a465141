/*
 * Contract for localized text: the current locale id, a tag-to-priority map of the kind
 * PhrasePriority entries describe, a locale-change event, and getters that return LocalizedString
 * values from separate categories. The category getters take an optional key tag. The passenger
 * phrase getters instead return, through an out parameter, the tag of the phrase they picked, so a
 * caller can tell which phrase it got.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Localization
{
[Serializable]
public struct PhrasePriority
{
    public string Tag;
    public int Priority;
}

public interface ILocalizationManager
{
    int LocaleID { get; }
    Dictionary<string, int> PhrasePriorities { get; }
    event Action OnLocaleChanged;
    
    /// <summary>
    /// Returns an IEnumerator, so it runs as a coroutine and the switch need not be complete when
    /// the call returns.
    /// </summary>
    IEnumerator SetLocale(int localeID);

    LocalizedString GetRandomPhrase(string keyTag = null);
    LocalizedString GetSettingsUIString(string keyTag = null);
    LocalizedString GetInGameString(string keyTag = null);
    LocalizedString GetPuttableItemsString(string keyTag = null);
    LocalizedString GetRoutesString(string keyTag = null);
    LocalizedString GetSuddenRulesString(string keyTag = null);
    LocalizedString GetSellableItemsString(string keyTag = null);
    LocalizedString GetMoneyActionsDescriptionsString(string keyTag = null);
    LocalizedString GetEndScreenStatsString(string keyTag = null);
    LocalizedString GetTutorialString(string keyTag = null);
    LocalizedString GetMinigamesString(string keyTag = null);

    LocalizedString GetInitialCashPhrase(out string phraseTag);
    LocalizedString GetInitialCardPhrase(out string phraseTag);
    LocalizedString GetInitialTravelPassPhrase(out string phraseTag);
    LocalizedString GetInitialNonePhrase(out string phraseTag);
    LocalizedString GetComplainingBothPhrase(out string phraseTag);
    LocalizedString GetComplainingTicketPhrase(out string phraseTag);
    LocalizedString GetComplainingChangePhrase(out string phraseTag);
    LocalizedString GetStartFightPhrase(out string phraseTag);
    LocalizedString GetStopAdditionalItemPhrase(out string phraseTag);
    LocalizedString GetComplainValuableTakenPhrase(out string phraseTag);
    LocalizedString GetComplainDiscontentPhrase(out string phraseTag);
    LocalizedString GetAlreadyGotEverythingPhrase(out string phraseTag);
    LocalizedString GetWonFightPhrase(out string phraseTag);
}
}
