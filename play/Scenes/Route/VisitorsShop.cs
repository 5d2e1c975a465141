// Host, route scenes: what the shopkeeper sells — the 13 goods (tickets, the leg, fight and lucky
// charm upgrades, and nine consumables), each a takeable item with its price label, made by its
// factory asset. Tickets are always on the counter and renew when bought; the other slots are
// filled at random from the rest. Shop names for `aim`: SellableTickets, SellableLegUpgrade,
// SellableFightUpgrade, SellableLuckyCharmUpgrade, SellableXrayGlasses, SellableInspectorHammer,
// SellableTicketsGrenade, SellablePerfume, SellableMop, SellableWipe, SellableQuantumTape,
// SellableFan, SellableWaterPump; the shopkeeper takes the pouch's content on KuliokReceive.
using System.Collections.Generic;
using Handing.Shop.SellableItems;
using Handing.Shop.SellableItems.Fan;
using Handing.Shop.SellableItems.FightUpgrade;
using Handing.Shop.SellableItems.InspectorHammer;
using Handing.Shop.SellableItems.LegUpgrade;
using Handing.Shop.SellableItems.LuckyCharmUpgrade;
using Handing.Shop.SellableItems.Mop;
using Handing.Shop.SellableItems.Perfume;
using Handing.Shop.SellableItems.QuantumTape;
using Handing.Shop.SellableItems.Tickets;
using Handing.Shop.SellableItems.TicketsGrenade;
using Handing.Shop.SellableItems.WaterPump;
using Handing.Shop.SellableItems.Wipe;
using Handing.Shop.SellableItems.XrayGlasses;
using Shopkeepers;
using UnityEngine;
using Utils.OutlinedObject;

namespace Play
{
    public sealed partial class RouteScene
    {
        public const int ShopSlots = 3;

        /// <summary>The price of each good (upgrades: the price of the next level).</summary>
        public static readonly Dictionary<SellableItemType, int> ShopPrices = new Dictionary<SellableItemType, int>
        {
            { SellableItemType.Tickets, 10 }, { SellableItemType.XrayGlasses, 15 }, { SellableItemType.InspectorHammer, 25 },
            { SellableItemType.TicketsGrenade, 30 }, { SellableItemType.Perfume, 10 }, { SellableItemType.Mop, 10 },
            { SellableItemType.Wipe, 10 }, { SellableItemType.QuantumTape, 20 }, { SellableItemType.Fan, 15 }, { SellableItemType.WaterPump, 15 },
        };

        /// <summary>A good's factory (the asset other scripts find by its type name) with its item template.</summary>
        private static TFactory Good<TItem, TFactory>(SellableItemType type, bool optional, bool renewable = false)
            where TItem : SellableItem where TFactory : SellableItemsFactory =>
            Assets.Get<TFactory>(typeof(TFactory).Name, factory =>
            {
                var prefab = ItemPrefab<TItem>(typeof(TItem).Name);
                prefab.GetComponent<BoxCollider>().size = new Vector3(0.15f, 0.12f, 0.15f); // a box or bottle, not a flat bill
                var label = Ui.Node("PriceLabel", prefab);
                var labelAnimator = label.AddComponent<Animator>();
                labelAnimator.RegisterTransition("Bounce", "Bounce", 0.3f, "Idle");
                ShopPrices.TryGetValue(type, out int price);
                Fields.Set(prefab.GetComponent<TItem>(), ("itemType", type), ("outlineOnMouseOver", prefab.GetComponent<OutlineOnMouseOver>()),
                    ("isRenewable", renewable), ("initialPrice", price), ("priceTMP", Ui.Text("Price", label)), ("priceLabel", label),
                    ("priceLabelAnimator", labelAnimator), ("notEnoughMoneyColor", Color.red), ("notEnoughMoneyColorToTarget", 0.1f),
                    ("notEnoughMoneyColorToOriginal", 0.1f), ("itemNameTag", type + "Name"), ("itemInfoTag", type + "Info"),
                    ("interactionMainControl", Inputs.Ref("Interact")));
                Fields.Set(factory, ("itemPrefab", prefab), ("itemType", type), ("isOptionalToSell", optional), ("isOptionalToSellInEndless", optional));
                RouteSupport.FillAsset(factory);
            });

        public static LuckyCharmLevelStrategy[] LuckyCharmLevels() => new[]
        {
            Assets.Get<LuckyCharmLevelStrategy>("LuckyCharmLevel1", s => Fields.Set(s, ("price", 0), ("levelNumber", 1),
                ("valuablePickupableChanceIncrease", 0f), ("valuablePickupableCostMultiplier", 1f))),
            Assets.Get<LuckyCharmLevelStrategy>("LuckyCharmLevel2", s => Fields.Set(s, ("price", 20), ("levelNumber", 2),
                ("valuablePickupableChanceIncrease", 0.1f), ("valuablePickupableCostMultiplier", 1.5f))),
            Assets.Get<LuckyCharmLevelStrategy>("LuckyCharmLevel3", s => Fields.Set(s, ("price", 40), ("levelNumber", 3),
                ("valuablePickupableChanceIncrease", 0.2f), ("valuablePickupableCostMultiplier", 2f))),
        };

        /// <summary>All 13 goods, tickets first.</summary>
        public static SellableItemsFactory[] ShopGoods()
        {
            var tickets = Good<SellableTickets, SellableTicketsFactory>(SellableItemType.Tickets, false, true);
            Fields.Set(tickets, ("ticketsStrategies", new[]
            {
                Assets.Get<SellableAmountStrategy>("Tickets10", s => Fields.Set(s, ("price", ShopPrices[SellableItemType.Tickets]), ("amount", 10))),
            }));
            Fields.Set(Good<SellableLegUpgrade, SellableLegUpgradeFactory>(SellableItemType.LegUpgrade, true), ("legLevelStrategies", LegLevels()));
            Fields.Set(Good<SellableFightUpgrade, SellableFightUpgradeFactory>(SellableItemType.FightUpgrade, true), ("fightLevelStrategies", FightLevels()));
            Fields.Set(Good<SellableLuckyCharmUpgrade, SellableLuckyCharmUpgradeFactory>(SellableItemType.LuckyCharmUpgrade, true),
                ("luckyCharmLevelStrategies", LuckyCharmLevels()));
            return new SellableItemsFactory[]
            {
                tickets,
                Assets.Get<SellableLegUpgradeFactory>(nameof(SellableLegUpgradeFactory)),
                Assets.Get<SellableFightUpgradeFactory>(nameof(SellableFightUpgradeFactory)),
                Assets.Get<SellableLuckyCharmUpgradeFactory>(nameof(SellableLuckyCharmUpgradeFactory)),
                Good<SellableXrayGlasses, SellableXrayGlassesFactory>(SellableItemType.XrayGlasses, true),
                Good<SellableInspectorHammer, SellableInspectorHammerFactory>(SellableItemType.InspectorHammer, true),
                Good<SellableTicketsGrenade, SellableTicketsGrenadeFactory>(SellableItemType.TicketsGrenade, true),
                Good<SellablePerfume, SellablePerfumeFactory>(SellableItemType.Perfume, true),
                Good<SellableMop, SellableMopFactory>(SellableItemType.Mop, true),
                Good<SellableWipe, SellableWipeFactory>(SellableItemType.Wipe, true),
                Good<SellableQuantumTape, SellableQuantumTapeFactory>(SellableItemType.QuantumTape, true),
                Good<SellableFan, SellableFanFactory>(SellableItemType.Fan, true),
                Good<SellableWaterPump, SellableWaterPumpFactory>(SellableItemType.WaterPump, true),
            };
        }

        partial void BuildShop()
        {
            // Shopping looks down at the counter, so the goods, the pouch and the bag are all in view.
            var shopkeeper = ShopkeeperPrefab();
            shopkeeper.transform.Find("LookAt").localPosition = new Vector3(0f, 1.0f, 0f);
            if (shopkeeper.transform.Find("ItemInfo") == null)
            {
                // The label over the counter: the outlined good's name, level (upgrades) and what it does.
                var info = Ui.Node("ItemInfo", shopkeeper, false);
                var level = Ui.Node("Level", info);
                var levelText = Ui.Text("LevelNumber", level);
                var infoText = Ui.Text("Info", info);
                Fields.Set(shopkeeper.GetComponent<Shopkeeper>(), ("itemInfoObj", info), ("levelTMP", levelText), ("itemInfoTMP", infoText),
                    ("localizeLevelEvent", LocalizedTextBinding.Add(levelText)), ("localizeItemInfoEvent", LocalizedTextBinding.Add(infoText)),
                    ("localizeItemNameEvent", LocalizedTextBinding.Add(Ui.Text("Name", info))));
                // The pouch goes to the hand held out (outlined under the hand cursor while the pouch is carried).
                var receive = shopkeeper.transform.Find("KuliokReceive").gameObject;
                var hover = receive.AddComponent<OutlineOnMouseOver>();
                Fields.Set(hover, ("outline", Fields.Get(shopkeeper.GetComponent<Shopkeeper>(), "bodyOutline")),
                    ("layerMask", (LayerMask)(1 << RouteLayers.Handing)), ("maxDistance", 20f));
                hover.enabled = false;
                Fields.Set(shopkeeper.GetComponent<Shopkeeper>(), ("outlineOnMouseOver", hover));
            }
            foreach (SellableItemType type in System.Enum.GetValues(typeof(SellableItemType)))
            {
                Entry("SellableItems", type + "Name");
                Entry("SellableItems", type + "Info");
            }
            Fields.Set(_balance, ("luckyCharmLevelStrategy", LuckyCharmLevels()[0]));
            var controls = (GameObject)Fields.Get(_shop, "controlsUI");
            Fields.Set(controls.AddComponent<ScreenReadout>(), ("text", Ui.Text("Counter", controls)), ("kind", ScreenReadout.Kind.Counter));
            Fields.Set(_shopkeepers, ("sellableItemsFactories", ShopGoods()), ("sellableItemsSlots", ShopSlots));
        }
    }
}
