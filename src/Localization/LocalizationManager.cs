using Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;

namespace Localization
{
    /// <summary>
    /// LocalizationManager is responsible for handling all localized texts of the game at runtime based
    /// on the current system language settings or player's request.
    /// </summary>
    public class LocalizationManager : MonoBehaviour, ILocalizationManager
    {
        /// <summary>
        /// This is a shared asset, so every scene that references it sees the same registered
        /// instance.
        /// </summary>
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket; // Manager socket for singleton implementation
        /// <summary>
        /// Copied into the dictionary at Start. Later edits to this array do not affect lookups.
        /// </summary>
        [SerializeField] private PhrasePriority[] phrasePriorities;                   // List of phrases priorities to be shown
        // String tables:
        [SerializeField] private LocalizedStringTable dialoguesTable;
        [SerializeField] private LocalizedStringTable settingsUITable;
        [SerializeField] private LocalizedStringTable inGameTable;
        [SerializeField] private LocalizedStringTable puttableItemsTable;
        [SerializeField] private LocalizedStringTable routesTable;
        [SerializeField] private LocalizedStringTable suddenRulesTable;
        [SerializeField] private LocalizedStringTable sellableItemsTable;
        [SerializeField] private LocalizedStringTable moneyActionsDescriptionsTable;
        [SerializeField] private LocalizedStringTable endScreenStatsTable;
        [SerializeField] private LocalizedStringTable tutorialTable;
        [SerializeField] private LocalizedStringTable minigamesTable;

        /// <summary>
        /// Keys are the same tag strings that the phrase getters hand back through their out
        /// parameter.
        /// </summary>
        private Dictionary<string, int> _phrasePriorities = new();                    // Phrases names with assigned levels

        /// <summary> Property for the current locale. </summary>
        public int LocaleID { get; private set; }
        /// <summary> Property for the phrases priorities container. </summary>
        public Dictionary<string, int> PhrasePriorities => _phrasePriorities;

        /// <summary> Event that should be raised after any locale change. </summary>
        public event Action OnLocaleChanged;

        private void Awake()
        {
            // Registering in Awake lets other objects reach this manager through the socket from
            // their own Start.
            localizationManagerSocket.Instance = this;

            // Raising a locale change event:
            LocalizationSettings.SelectedLocaleChanged += _ => OnLocaleChanged?.Invoke();
        }

        private void Start()
        {
            // Checking out the locale key from PlayerPrefs and updating a current LocaleID depending on it:
            LocaleID = PlayerPrefs.HasKey("LocaleKey") ? PlayerPrefs.GetInt("LocaleKey") : 0;
            // LocaleID is updated at once, but the actual switch happens after initialization
            // completes, possibly in a later frame.
            StartCoroutine(SetLocale(LocaleID));

            // Adding phrases priorities to a container:
            foreach (var phrasePriority in phrasePriorities)
            {
                // Tags must be unique in the inspector array, since Dictionary.Add throws on a
                // duplicate key.
                _phrasePriorities.Add(phrasePriority.Tag, phrasePriority.Priority);
            }
        }

        /// <summary>
        /// Changing the current locale depending on the list of available once.
        /// </summary>
        /// <param name="localeID"> Locale index to be changed. </param>
        public IEnumerator SetLocale(int localeID)
        {
            // AvailableLocales is only filled once initialization finishes, so the index lookup
            // below must wait for it.
            yield return LocalizationSettings.InitializationOperation;
            // localeID indexes the order of the available locales list and must be below its
            // count. A saved value outside that range throws here.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[localeID];
            // The choice is saved only after selection succeeds, so an index that throws above is
            // never written back.
            PlayerPrefs.SetInt("LocaleKey", localeID);
        }

        /// <summary>
        /// Getting a random phrase from a shared data based on a filter by tag.
        /// </summary>
        /// <param name="keyTag"> A current phrase's tag (no tag for a default case). </param>
        /// <returns> A random phrase from a shared data based on a filter by tag </returns>
        public LocalizedString GetRandomPhrase(string keyTag = null)
        {
            var dialoguesSharedTable = dialoguesTable.GetTable().SharedData;
            // Every dialogue entry must carry Tag metadata, because its name is read without a
            // check. Only entries whose tag name equals keyTag exactly are kept, so a null keyTag
            // keeps just entries whose tag name is null.
            var dialoguesTagArray = dialoguesSharedTable.Entries.FindAll(entry => entry.Metadata.GetMetadata<Metadata.Tag>().name == keyTag);
            // The integer overload of Random.Range excludes its upper bound, so a Count of 3
            // yields index 0, 1 or 2. Each requested tag must match at least one entry, or
            // indexing the empty list throws.
            var randomTagEntry = dialoguesTagArray[UnityEngine.Random.Range(0, dialoguesTagArray.Count)];

            // This returns a reference rather than resolved text, so the caller gets the string in
            // whichever locale is selected when it is evaluated.
            return new LocalizedString(dialoguesTable.TableReference, randomTagEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetSettingsUIString(string key = null)
        {
            var settingsUISharedTable = settingsUITable.GetTable().SharedData;
            // Find returns null when no entry has this key, and reading Key on the next line then
            // throws, so the key must exist in the table. The same holds for every getter below.
            var settingsUIEntry = settingsUISharedTable.Entries.Find(entry => entry.Key == key);

            // The returned key equals the requested one; the lookup only ties it to an existing
            // entry.
            return new LocalizedString(settingsUITable.TableReference, settingsUIEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetInGameString(string key = null)
        {
            var inGameSharedTable = inGameTable.GetTable().SharedData;
            var inGameEntry = inGameSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(inGameTable.TableReference, inGameEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetPuttableItemsString(string key = null)
        {
            var puttableItemsSharedTable = puttableItemsTable.GetTable().SharedData;
            var puttableItemsEntry = puttableItemsSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(puttableItemsTable.TableReference, puttableItemsEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetRoutesString(string key = null)
        {
            var routesSharedTable = routesTable.GetTable().SharedData;
            var routesEntry = routesSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(routesTable.TableReference, routesEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetSuddenRulesString(string key = null)
        {
            var suddenRulesSharedTable = suddenRulesTable.GetTable().SharedData;
            var suddenRulesEntry = suddenRulesSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(suddenRulesTable.TableReference, suddenRulesEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetSellableItemsString(string key = null)
        {
            var sellableItemsSharedTable = sellableItemsTable.GetTable().SharedData;
            var sellableItemsEntry = sellableItemsSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(sellableItemsTable.TableReference, sellableItemsEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetMoneyActionsDescriptionsString(string key = null)
        {
            var moneyActionsSharedTable = moneyActionsDescriptionsTable.GetTable().SharedData;
            var moneyActionsEntry = moneyActionsSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(moneyActionsDescriptionsTable.TableReference, moneyActionsEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetEndScreenStatsString(string key = null)
        {
            var endScreenStatsSharedTable = endScreenStatsTable.GetTable().SharedData;
            var endScreenStatsEntry = endScreenStatsSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(endScreenStatsTable.TableReference, endScreenStatsEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetTutorialString(string key = null)
        {
            var tutorialSharedTable = tutorialTable.GetTable().SharedData;
            var tutorialEntry = tutorialSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(tutorialTable.TableReference, tutorialEntry.Key);
        }

        /// <summary>
        /// Getting a requested phrase from a shared data.
        /// </summary>
        /// <param name="key"> A current phrase's name. </param>
        /// <returns> A localized phrase for the requested name. </returns>
        public LocalizedString GetMinigamesString(string key = null)
        {
            var minigamesSharedTable = minigamesTable.GetTable().SharedData;
            var minigamesEntry = minigamesSharedTable.Entries.Find(entry => entry.Key == key);

            return new LocalizedString(minigamesTable.TableReference, minigamesEntry.Key);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetInitialCashPhrase(out string phraseTag)
        {
            // The tag is also returned through the out parameter so the caller can look up its
            // priority in PhrasePriorities. The other phrase getters follow the same pattern with
            // their own tag.
            var keyTag = "InitialCash";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetInitialCardPhrase(out string phraseTag)
        {
            var keyTag = "InitialCard";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetInitialTravelPassPhrase(out string phraseTag)
        {
            var keyTag = "InitialTravelPass";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetInitialNonePhrase(out string phraseTag)
        {
            var keyTag = "InitialNone";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetComplainingBothPhrase(out string phraseTag)
        {
            var keyTag = "ComplainingBoth";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetComplainingTicketPhrase(out string phraseTag)
        {
            var keyTag = "ComplainingTicket";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetComplainingChangePhrase(out string phraseTag)
        {
            var keyTag = "ComplainingChange";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetStartFightPhrase(out string phraseTag)
        {
            var keyTag = "StartFight";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetStopAdditionalItemPhrase(out string phraseTag)
        {
            var keyTag = "StopAdditionalItem";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetComplainValuableTakenPhrase(out string phraseTag)
        {
            var keyTag = "ComplainValuableTaken";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetComplainDiscontentPhrase(out string phraseTag)
        {
            var keyTag = "ComplainDiscontent";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetAlreadyGotEverythingPhrase(out string phraseTag)
        {
            var keyTag = "AlreadyGotEverything";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }

        /// <summary>
        /// Getting a random phrase with an appropriate tag.
        /// </summary>
        /// <param name="phraseTag"> Current phrase's tag. </param>
        /// <returns> Random localized phrase. </returns>
        public LocalizedString GetWonFightPhrase(out string phraseTag)
        {
            var keyTag = "WonFight";
            phraseTag = keyTag;
            return GetRandomPhrase(keyTag);
        }
    }
}
