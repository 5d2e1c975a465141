// Host, route scenes: the string-table entries the route scripts look up (the project's tables
// are not in the repository): passenger lines by tag, month names, money-action descriptions.
// Added once; a LocalizedString shows as "Table/Entry".
using System.Linq;
using Localization;
using UnityEngine.Localization.Tables;

namespace Play
{
    public sealed partial class RouteScene
    {
        public static readonly string[] PhraseTags =
        {
            "InitialCash", "InitialCard", "InitialTravelPass", "InitialNone", "ComplainingBoth", "ComplainingTicket", "ComplainingChange",
            "StartFight", "StopAdditionalItem", "ComplainValuableTaken", "ComplainDiscontent", "AlreadyGotEverything", "WonFight",
        };

        public static readonly string[] MoneyActionKeys =
        {
            "wasServed", "scammerServed", "arriveAtDestination", "rulebreakerKickedOut", "suddenRuleViolatorKickedOut", "wonFight", "lostFight",
            "nonScammersAtBusStop", "suddenRuleViolatorsAtBusStop", "skipFight", "valuableStolen", "tips", "slotMachine",
        };

        /// <summary>Which line wins when a passenger has several to say (higher replaces lower or equal).</summary>
        private static PhrasePriority[] PhrasePriorities() => PhraseTags.Select(t => new PhrasePriority
        {
            Tag = t,
            Priority = t.StartsWith("Initial") ? 0 : t is "StartFight" or "WonFight" ? 3 : t is "StopAdditionalItem" or "ComplainValuableTaken" ? 2 : 1,
        }).ToArray();

        private static void Entry(string table, string key, string tag = null)
        {
            var entries = StringTable.ForName(table).SharedData.Entries;
            if (entries.Any(e => e.Key == key)) return;
            var entry = new SharedTableData.SharedTableEntry(key);
            entry.Metadata.AddMetadata(new Metadata.Tag { name = tag });
            entries.Add(entry);
        }

        private static void Texts()
        {
            foreach (var tag in PhraseTags)
                for (int i = 1; i <= 2; i++) Entry("Dialogues", tag + i, tag);
            Entry("Dialogues", "Default1");
            foreach (var month in new[] { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" })
                Entry("InGame", month + "Key");
            Entry("InGame", "bcKey");
            foreach (var route in RouteAssets.All)
                foreach (var tag in new[] { route.RouteNameTag, route.RouteDescriptionTag, route.RouteFeaturesTag, route.NightRouteFeaturesTag })
                    Entry("Routes", tag);
            foreach (var value in System.Enum.GetNames(typeof(Passengers.Sex)).Concat(System.Enum.GetNames(typeof(Passengers.AgeGroups)))
                         .Concat(System.Enum.GetNames(typeof(Passengers.PassengerTypes))))
                Entry("InGame", char.ToLowerInvariant(value[0]) + value.Substring(1) + "Key");
            foreach (var key in MoneyActionKeys) Entry("MoneyActionsDescriptions", key);
            // Unset key fields are empty strings (as an unfilled inspector field is).
            foreach (var table in new[] { "InGame", "MoneyActionsDescriptions", "SuddenRules", "SellableItems", "Routes", "EndScreenStats" }) Entry(table, "");
        }
    }
}
