// Host, route scenes: the data assets a route scene uses — the route's stops and payment weights
// (set on its Route asset), bills, passenger types (both sexes and three age groups, or the
// route's species), the cash, card and travel-pass factories with their item templates.
using System.Collections.Generic;
using System.Linq;
using Money;
using Passengers;
using Passengers.Items.Card;
using Passengers.Items.Cash;
using Passengers.Items.TravelPass;
using TMPro;
using UnityEngine;
using Utils;
using Utils.OutlinedObject;

namespace Play
{
    public sealed partial class RouteScene
    {
        public static readonly int[] BillValues = { 1, 2, 5, 10, 20, 50 };

        /// <summary>
        /// Looks up or builds the bill asset named after its value, and the setup callback writes
        /// that same value into the bill, so Bill(20) gives an asset named "Bill20" whose value
        /// field is 20.
        /// </summary>
        public static Bill Bill(int value) => Assets.Get<Bill>("Bill" + value, b => Fields.Set(b, ("value", value)));

        /// <summary>A weighted bag with its premade entries (as the inspector would list them).</summary>
        public static WeightedRandomBag<T> Bag<T>(params (T value, float weight)[] entries)
        {
            // Entries go straight into the bag's private premadeEntries list, read through
            // Fields.Get, in the order given. Weights are stored as passed and not normalized
            // here, so Bag((a, 1f), (b, 3f)) holds a at weight 1 and b at weight 3.
            var bag = new WeightedRandomBag<T>();
            var list = (List<WeightedRandomBag<T>.Entry>)Fields.Get(bag, "premadeEntries");
            foreach (var (value, weight) in entries) list.Add(new WeightedRandomBag<T>.Entry { Value = value, Weight = weight });
            return bag;
        }

        /// <summary>
        /// Space and Underwater are the routes that Species gives extra species. For those two,
        /// PassengerTypeList builds adults per species instead of humans per age group.
        /// </summary>
        private static bool ByAgeGroup(RouteType t) => t != RouteType.Space && t != RouteType.Underwater;

        /// <summary>
        /// Any route type other than Space or Underwater gets humans only.
        /// </summary>
        private static PassengerTypes[] Species(RouteType t) => t == RouteType.Space
            ? new[] { PassengerTypes.Human, PassengerTypes.Alien, PassengerTypes.Robot }
            : t == RouteType.Underwater ? new[] { PassengerTypes.Human, PassengerTypes.Fishman, PassengerTypes.Crustacean }
            : new[] { PassengerTypes.Human };

        /// <summary>Stops, payment weights and passenger types on the route asset (values the asset file would hold).</summary>
        private void ConfigureRoute()
        {
            var o = Options;
            var t = Route.RouteType;
            int n = o.Stops;
            var w = o.PaymentWeights;
            // The payment weights are read by position: index 0 is Cash through index 5 is
            // TravelPassIncorrect, so PaymentWeights needs at least six entries. The one bag built
            // here is shared by the wait, avoid and immediate weight fields.
            var payments = Bag((PaymentTypes.Cash, w[0]), (PaymentTypes.Card, w[1]), (PaymentTypes.TravelPassCorrect, w[2]),
                (PaymentTypes.CashFake, w[3]), (PaymentTypes.CardInvalid, w[4]), (PaymentTypes.TravelPassIncorrect, w[5]));
            // With n stops, names run from 1 to n, for example "Beach stop 1". Each percentage is
            // 0.05 + 0.9·i/n, so n = 4 gives 0.05, 0.275, 0.5 and 0.725, always at least 0.05 and
            // below 0.95. Stop audio clips are indexed from 0. If n is 0, all three arrays are
            // empty.
            Fields.Set(Route,
                ("busStopsNames", Enumerable.Range(1, n).Select(i => t + " stop " + i).ToArray()),
                ("busStopsPercentages", Enumerable.Range(0, n).Select(i => 0.05f + 0.9f * i / n).ToArray()),
                ("busStopsAudios", Enumerable.Range(0, n).Select(i => Assets.Clip("StopAudio" + i, 1f)).ToArray()),
                ("suddenRulesFrequency", 2), ("spawnByAgeGroup", ByAgeGroup(t)),
                ("isTravelPassExtended", t == RouteType.Countryside || t == RouteType.Beach),
                ("isTravelPassSpace", t == RouteType.Space || t == RouteType.Underwater),
                ("isTravelPassPrehistoric", t == RouteType.Prehistoric),
                ("isGravityModified", t == RouteType.Space), ("modifiedGravity", -4f),
                ("passengerTypes", PassengerTypeList(t)),
                ("passengerAvatars", new[] { Assets.Sprite("Avatar1"), Assets.Sprite("Avatar2") }),
                ("paymentTypeWaitWeights", payments), ("paymentTypeAvoidWeights", payments), ("paymentTypeImmediateWeights", payments));
            // Every rider group may carry a wallet (dropped when knocked out).
            foreach (var group in new[] { "possibeValuablePickupableMenItemsPrefabs", "possibeValuablePickupableWomenItemsPrefabs",
                         "possibeValuablePickupableBoysItemsPrefabs", "possibeValuablePickupableGirlsItemsPrefabs", "possibeValuablePickupableOldMenItemsPrefabs",
                         "possibeValuablePickupableOldWomenItemsPrefabs", "possibleValuablePickupableHumansItemsPrefabs", "possibleValuablePickupableAliensItemsPrefabs",
                         "possibleValuablePickupableRobotsItemsPrefabs", "possibleValuablePickupableFishmenItemsPrefabs", "possibleValuablePickupableCrustaceansItemsPrefabs" })
                Fields.Set(Route, (group, Bag((WalletPrefab(), 1f))));
            // Runs only after every explicit route field above has been written.
            RouteSupport.FillAsset(Route);
        }

        /// <summary>
        /// Both branches give six entries. An age-grouped route gives 2 sexes × 3 age groups, all
        /// human. Space and Underwater give 3 species × 2 sexes, all adults.
        /// </summary>
        private static PassengerData[] PassengerTypeList(RouteType t)
        {
            var list = new List<PassengerData>();
            if (ByAgeGroup(t))
            {
                foreach (var sex in new[] { Sex.Male, Sex.Female })
                    foreach (var age in new[] { AgeGroups.Child, AgeGroups.Adult, AgeGroups.Older })
                        list.Add(PassengerType(t, sex, age, Passengers.PassengerTypes.Human));
            }
            else
            {
                foreach (var species in Species(t))
                    foreach (var sex in new[] { Sex.Male, Sex.Female })
                        list.Add(PassengerType(t, sex, AgeGroups.Adult, species));
            }
            return list.ToArray();
        }

        /// <summary>
        /// The asset name joins the enum names, for example "Underwater-Fishman-Male-Adult", so
        /// each combination gets its own name. Every type shares one passenger prefab and avatar,
        /// pays by waiting, has 3 max health, and draws sit or stand at equal weight.
        /// </summary>
        private static PassengerData PassengerType(RouteType route, Sex sex, AgeGroups age, PassengerTypes species) =>
            Assets.Get<PassengerData>(route + "-" + species + "-" + sex + "-" + age, d =>
            {
                Fields.Set(d, ("passengerPrefab", PassengerPrefab()), ("avatarPhoto", Assets.Sprite("Avatar1")),
                    ("ageGroup", age), ("sex", sex), ("passengerType", species), ("payingMethod", PayingMethods.Wait),
                    ("desireToSit", DesireToSit.Unset), ("desireToSitWeights", Bag((DesireToSit.Sit, 1f), (DesireToSit.Stand, 1f))),
                    ("maxHealth", 3), ("aggressivenessThreshold", 1f));
                // Called inside the setup callback after this type's own fields are set.
                RouteSupport.FillAsset(d);
            });

        /// <summary>The item a passenger hands over: takeable on the handing layer, outlined under the hand.</summary>
        private static GameObject ItemPrefab<T>(string name) where T : TakeableItem
        {
            // All three payment items are built here, and only their component type and material
            // name differ.
            var prefab = EngineHost.NewPrefab(name);
            prefab.layer = RouteLayers.Handing;
            RouteSupport.Box(prefab, Vector3.zero, new Vector3(0.15f, 0.1f, 0.02f), true);
            var item = prefab.AddComponent<T>();
            var outline = prefab.AddComponent<Outline>();
            // The outline starts disabled, and OutlineOnMouseOver receives it to switch on when
            // hovered.
            outline.enabled = false;
            var hover = prefab.AddComponent<OutlineOnMouseOver>();
            // The mask is made from the handing layer alone, matching the layer set on this prefab
            // above, so hover checks reach only handed items within 20 units.
            Fields.Set(hover, ("outline", outline), ("layerMask", (LayerMask)(1 << RouteLayers.Handing)), ("maxDistance", 20f));
            var renderer = prefab.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = Assets.Material(name);
            Fields.Set(item, ("outline", outline), ("itemRenderer", renderer));
            // Type-specific fields are chosen from the runtime type of the added component. Cash
            // gets a value text and the interact control, a travel pass gets only the control, and
            // a card gets a red invalid tint with 0.1 transition values.
            if (item is CashUnit) Fields.Set(item, ("valueTMP", Ui.Text("Value", prefab)), ("interactionMainControl", Inputs.Ref("Interact")));
            if (item is TravelPassUnit) Fields.Set(item, ("interactionMainControl", Inputs.Ref("Interact")));
            if (item is CardUnit) Fields.Set(item, ("invalidColor", Color.red), ("invalidColorToTarget", 0.1f), ("invalidColorToOriginal", 0.1f));
            RouteSupport.Fill(prefab);
            return prefab;
        }

        /// <summary>
        /// Each factory is looked up or built under a fixed asset name, and its item prefab is made
        /// inside the setup callback.
        /// </summary>
        public static CashFactory CashFactory() => Assets.Get<CashFactory>("CashFactory", f =>
            Fields.Set(f, ("moneyManagerSocket", Assets.Get<MoneyManagerSocket>()), ("itemPrefab", ItemPrefab<CashUnit>("Cash"))));

        public static CardFactory CardFactory() => Assets.Get<CardFactory>("CardFactory", f =>
            Fields.Set(f, ("itemPrefab", ItemPrefab<CardUnit>("Card"))));

        /// <summary>
        /// Valid and expired day limits are both 365, and at most 3 allowed items are shown.
        /// </summary>
        public static TravelPassFactory TravelPassFactory() => Assets.Get<TravelPassFactory>("TravelPassFactory", f =>
            Fields.Set(f, ("passengersManagerSocket", Assets.Get<PassengersManagerSocket>()),
                ("localizationManagerSocket", Assets.Get<Localization.LocalizationManagerSocket>()),
                ("itemPrefab", ItemPrefab<TravelPassUnit>("TravelPass")), ("maxValidDays", 365), ("maxExpiredDays", 365), ("maxShownAllowedItems", 3)));
    }
}
