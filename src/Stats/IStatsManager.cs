/*
 * Contract for game statistics as read-write integers: counts of routes, stops, passengers served
 * and ejected, money, tickets, inspectors, goods, fights and stolen valuables; highs such as the
 * most passengers aboard or the most money held; and a count for each kind of item collected,
 * caught or cleaned up. Callers read and write each figure directly, since the interface offers no
 * increment methods.
 */
namespace Stats
{
    public interface IStatsManager
    {
        int RoutesCompleted { get; set; }
        int StopsVisited { get; set; }
        int PassengersServed { get; set; }
        int MoneyEarned { get; set; }
        int TicketsIssued { get; set; }
        int TicketsIssuedToScammers { get; set; }
        int TicketInspectorsMet { get; set; }
        int TicketInspectorsSentAway { get; set; }
        int GoodsBought { get; set; } 
        int FightsStarted { get; set; }
        int FightsWon { get; set; }
        int PassengersEjected { get; set; }
        int InnocentPassengersEjected { get; set; }
        int ValuablesStolen { get; set; }
        int MaxPassengersOnBoard { get; set; }
        int MostMoneyEarnedOnARoute { get; set; }
        int MostMoneyHeld { get; set; }
        int SodaBottlesCaught { get; set; }
        int ChickensCaught { get; set; }
        int PicklesCollected { get; set; }
        int PassengersPerfumed { get; set; }
        int SpillsCleaned { get; set; }
        int PassengersWiped { get; set; }
        int BeachBallsCollected { get; set; }
        int HotCornsCollected { get; set; }
        int PassengersUnpierced { get; set; }
        int OxygenTanksCollected { get; set; }
        int BlackHolesCollected { get; set; }
        int WindowsRepaired { get; set; }
        int DinosCaught { get; set; }
        int TorchesCollected { get; set; }
        int SpearsCollected { get; set; }
        int CloudsBlownAway { get; set; }
        int PufferfishCollected { get; set; }
        int CrabsCollected { get; set; }
        int JellyfishCollected { get; set; }
    }
}
