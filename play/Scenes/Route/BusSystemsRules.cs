// Host, route scenes: the sudden rules. The 37 rule assets (the ticket price rule is shown from
// the start; the others are drawn every RuleFrequency stops from the route's pool), the rule panel
// (pauses until Proceed), the rule icons on the bus board, the violators counter and the info-overlay
// entries. Banning rules fine 3..7 per violator at each stop; environment rules change 20..40 %.
// Pools: the age and sex bans where riders come by age group, the item bans of the route's extra
// items (BusSystemsExtras), and the environment rules that fit the route (no windows rule where
// windows already break, no features rule of the route's own kind...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Menus;
using Passengers;
using SuddenRules;
using SuddenRules.Rules;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>The item each item-banning rule bans.</summary>
        public static readonly Dictionary<Type, AdditionalItem> BannedItems = new Dictionary<Type, AdditionalItem>
        {
            [typeof(RuleNoBeer)] = AdditionalItem.Beer, [typeof(RuleNoSpeakers)] = AdditionalItem.Speaker,
            [typeof(RuleNoGuitars)] = AdditionalItem.Guitar, [typeof(RuleNoMouthwash)] = AdditionalItem.Mouthwash,
            [typeof(RuleNoPickleJars)] = AdditionalItem.PicklesJar, [typeof(RuleNoChicken)] = AdditionalItem.Chicken,
            [typeof(RuleNoClubs)] = AdditionalItem.Club, [typeof(RuleNoCornBuckets)] = AdditionalItem.CornBucket,
            [typeof(RuleNoCrabBuckets)] = AdditionalItem.CrabBucket, [typeof(RuleNoReefBlowers)] = AdditionalItem.ReefBlower,
            [typeof(RuleNoSeaUrchins)] = AdditionalItem.SeaUrchin, [typeof(RuleNoSunscreens)] = AdditionalItem.Sunscreen,
            [typeof(RuleNoTeleportRemotes)] = AdditionalItem.TeleportRemote, [typeof(RuleNoToxicFlowers)] = AdditionalItem.ToxicFlower,
            [typeof(RuleNoTridents)] = AdditionalItem.Trident, [typeof(RuleNoTubeBorsch)] = AdditionalItem.TubeBorsch,
        };

        private static readonly Type[] PeopleBans = { typeof(RuleNoBoys), typeof(RuleNoGirls), typeof(RuleNoGrandmas), typeof(RuleNoGrandpas) };

        /// <summary>Every rule class but the ticket price one (drawn rules).</summary>
        public static IEnumerable<Type> RuleTypes => typeof(SuddenRule).Assembly.GetTypes()
            .Where(t => typeof(SuddenRule).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(RuleTicketPriceChange)).OrderBy(t => t.Name);

        /// <summary>The rule asset of a class, with its keys, icon, fines or percentage range (made once, like an asset file).</summary>
        public static SuddenRule RuleAsset(Type type)
        {
            var get = typeof(Assets).GetMethod(nameof(Assets.Get)).MakeGenericMethod(type);
            var rule = (SuddenRule)get.Invoke(null, new object[] { type.Name, null, null });
            if (!string.IsNullOrEmpty(rule.NameKey)) return rule;
            bool banning = BannedItems.ContainsKey(type) || PeopleBans.Contains(type);
            bool percentage = HasField(type, "minPercentageChange");
            Fields.Set(rule, ("nameKey", type.Name + "Name"), ("descriptionKey", type.Name + "Description"), ("ruleIcon", Assets.Sprite(type.Name)),
                ("isBanningRule", banning), ("numberFractionPosition", new Vector3(0.5f, 0.5f, 0f)),
                ("numberCustomBeginning", percentage ? (type == typeof(RuleLowerDinosaurThreshold) ? "-" : "+") : type == typeof(RuleDoorBreak) ? "#" : ""),
                ("numberCustomEnd", percentage ? "%" : ""));
            foreach (var (field, value) in new (string, object)[]
                     {
                         ("minFine", 3), ("maxFine", 8), ("minPercentageChange", 0.2f), ("maxPercentageChange", 0.4f),
                         ("passengersSandyChance", 0.3f), ("passengersWetChance", 0.3f), ("passengersStinkyChance", 0.3f),
                         ("passengersPercentageHit", 0.3f), ("passengersKnockoutTime", 2f), ("minInterval", 15f), ("maxInterval", 30f),
                         ("passengersFliesChance", 0.3f), ("dinosaurThreshold", 0.8f),
                     })
                if (HasField(type, field)) Fields.Set(rule, (field, value));
            RouteSupport.FillAsset(rule);
            return rule;
        }

        private static bool HasField(Type type, string name) =>
            type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) != null;

        /// <summary>The rules a route draws from.</summary>
        public static IEnumerable<Type> RulePool(RouteType t)
        {
            var items = ExtraItems(t);
            foreach (var type in RuleTypes)
            {
                bool fits = BannedItems.TryGetValue(type, out var item) ? items.Contains(item)
                    : PeopleBans.Contains(type) ? ByAgeGroup(t)
                    : type == typeof(RuleEnableSpaceWindows) ? t != RouteType.Space && t != RouteType.Underwater
                    : type == typeof(RuleEnableUnderwaterWindows) ? t != RouteType.Space && t != RouteType.Underwater
                    : type == typeof(RuleBusWindowBreakFrequencyChange) ? t == RouteType.Space || t == RouteType.Underwater
                    : type == typeof(RuleHigherWaterSpeed) ? t == RouteType.Underwater
                    : type == typeof(RuleBusRandomShakeFrequencyChange) || type == typeof(RuleBusRandomShakeIntensityChange) ? t == RouteType.Countryside
                    : type == typeof(RuleApplyCountrysideFeatures) ? t != RouteType.Countryside
                    : type == typeof(RuleApplyBeachFeatures) ? t != RouteType.Beach
                    : type == typeof(RuleApplyPrehistoricFeatures) || type == typeof(RuleLowerDinosaurThreshold) ? t == RouteType.Prehistoric == (type == typeof(RuleLowerDinosaurThreshold))
                    : type == typeof(RuleMoreSandy) || type == typeof(RuleMoreWet) ? t == RouteType.Beach
                    : type == typeof(RuleMoreFliesCloud) ? t == RouteType.Prehistoric
                    : type == typeof(RuleMoreStinky) ? t == RouteType.Countryside || t == RouteType.Suburbs
                    : true; // door break, weaker gravity
                if (fits) yield return type;
            }
        }

        private void BuildSuddenRules()
        {
            if (BusOptions.RuleFrequency > 0) Fields.Set(Route, ("suddenRulesFrequency", BusOptions.RuleFrequency));
            var types = BusOptions.Rules != null ? RuleTypes.Where(t => BusOptions.Rules.Contains(t.Name)) : RulePool(Route.RouteType);
            var pool = types.Select(RuleAsset).ToList();
            var ticketRule = (SuddenRule)Fields.Get(_rules, "ruleTicketPriceChange");
            if (ticketRule.RuleIcon == null)
                Fields.Set(ticketRule, ("nameKey", "RuleTicketPriceChangeName"), ("descriptionKey", "RuleTicketPriceChangeDescription"),
                    ("ruleIcon", Assets.Sprite("RuleTicketPriceChange")), ("numberFractionPosition", new Vector3(0.5f, 0.5f, 0f)));
            foreach (var rule in pool.Append(ticketRule))
            {
                Entry("SuddenRules", rule.NameKey ?? "");
                Entry("SuddenRules", rule.DescriptionKey ?? "");
            }

            // The rule panel (the game pauses while it shows; Proceed hides it after the no-input time).
            var panel = Ui.Node("SuddenRulePanel", _canvas, false);
            var image = Ui.Image("RuleImage", panel);
            var number = Ui.Text("RuleNumber", image.gameObject);
            var description = Ui.Text("RuleDescription", panel);
            var tutorial = Ui.Node("BanningRulesIntro", _canvas, false);
            var tutorialWindow = Ui.Node("Window1", tutorial, false);
            Ui.Text("Text", tutorialWindow, "banning rules intro");

            // The rule board in the bus: slot 0 the ticket price, then the drawn rules; the violators counter.
            var board = Ui.Node("RuleBoard", _canvas);
            var icons = new Image[6];
            var numbers = new TMP_Text[icons.Length];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = Ui.Image("RuleIcon" + i, board);
                icons[i].gameObject.SetActive(false);
                numbers[i] = Ui.Text("Number", icons[i].gameObject);
                numbers[i].gameObject.SetActive(false);
            }
            var violators = Ui.Node("RuleViolators", board, false);
            Fields.Set(_rules, ("suddenRulesOptions", pool), ("applySuddenRulePanel", panel),
                ("suddenRuleNameLocalizeEvent", LocalizedText("RuleName", panel)), ("suddenRuleDescriptionLocalizeEvent", LocalizedTextBinding.Add(description)),
                ("suddenRuleDescriptionTMP", description), ("suddenRuleImage", image), ("suddenRuleNumberTMP", number),
                ("suddenRulesIcons", icons), ("suddenRulesIconsNumberTMPs", numbers), ("totalRulesViolatorsLabel", violators),
                ("totalRulesViolatorsAmountTMP", Ui.Text("Amount", violators)), ("banningRulesTutorialPanel", tutorial),
                ("banningRulesTutorialFirstWindow", tutorialWindow));
            if (!Options.Intros) PlayerPrefs.SetInt("showedBanningRulesTutorial", 1);

            // The info overlay lists the applied rules (one entry per rule).
            var infoOverlay = _canvas.GetComponentInChildren<InfoOverlay>(true);
            if (infoOverlay != null) Fields.Set(infoOverlay, ("suddenRuleUIPrefab", RuleEntryPrefab()));
        }

        private static GameObject RuleEntryPrefab() => Assets.Get<GameObject>("SuddenRuleEntry", null, () =>
        {
            var entry = EngineHost.NewPrefab("SuddenRuleEntry");
            entry.AddComponent<RectTransform>();
            var icon = Ui.Image("Icon", entry);
            var description = Ui.Text("Description", entry);
            Fields.Set(entry.AddComponent<SuddenRuleUI>(), ("icon", icon), ("nameLocalizeEvent", LocalizedText("Name", entry)),
                ("descriptionLocalizeEvent", LocalizedTextBinding.Add(description)), ("descriptionTMP", description),
                ("ruleNumber", Ui.Text("Number", icon.gameObject)));
            RouteSupport.Fill(entry);
            return entry;
        });
    }
}
