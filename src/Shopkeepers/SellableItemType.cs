/*
 * Goods a shopkeeper sells: tickets, three upgrades, and nine consumables matching the tools in
 * IConsumablesManager.
 */
using System;
using Routes;

namespace Shopkeepers
{
    [Serializable]
    public enum SellableItemType
    {
        Tickets,
        LegUpgrade,
        FightUpgrade,
        XrayGlasses,
        InspectorHammer,
        LuckyCharmUpgrade,
        TicketsGrenade,
        Perfume,
        Mop,
        Wipe,
        QuantumTape,
        Fan,
        WaterPump,
    }
}
