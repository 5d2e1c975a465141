/*
 * Tests for when a Passenger counts as served, for discontent limits and for travel-pass expiry.
 * NewPassenger makes a bare component with only a payment type. The tests set the public flags
 * step by step, the way a conductor would, and check WasServed, ScammerWasServed and the matching
 * events after each step. The last test connects a PassengersManager, fixed at 1 June 2000,
 * through its socket, so that showing a pass is checked against that date.
 */
using System;
using System.Reflection;
using Passengers;
using Passengers.Items.TravelPass;
using UnityEngine;
using Xunit;

public class PassengerTests
{
    /// <summary>
    /// Finds only private instance fields declared on the runtime type. A wrong name throws a null
    /// reference.
    /// </summary>
    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    private static Passenger NewPassenger(PaymentTypes type)
    {
        var passenger = new GameObject("Passenger").AddComponent<Passenger>();
        passenger.PaymentType = type;
        return passenger;
    }

    [Fact]
    public void CashPayerIsServedOnceCorrectChangeIsGiven()
    {
        EngineHost.Reset();
        var passenger = NewPassenger(PaymentTypes.Cash);
        int served = 0, unserved = 0;
        passenger.OnWasServed += _ => served++;
        passenger.OnWasUnserved += _ => unserved++;

        // The rider has paid and has a ticket but is still owed 15 in change, so they are not
        // served yet.
        passenger.HasPaid = true;
        passenger.ExpectedChange = 15;
        passenger.GotTicket = true;
        Assert.False(passenger.WasServed);

        // Once ExpectedChange reaches 0 the passenger is served. OnWasServed fires exactly once
        // and OnWasUnserved never fires.
        passenger.ExpectedChange -= 15;
        Assert.True(passenger.WasServed);
        Assert.Equal((1, 0), (served, unserved));
    }

    [Fact]
    public void WrongChangeOrNoPaymentLeavesPassengerUnserved()
    {
        EngineHost.Reset();
        var shortChanged = NewPassenger(PaymentTypes.Cash);
        shortChanged.HasPaid = true;
        shortChanged.ExpectedChange = 20;
        shortChanged.GotTicket = true;
        // Only 10 of the 20 change is given, so 10 is still owed and the cash payer stays
        // unserved.
        shortChanged.ExpectedChange -= 10;
        Assert.False(shortChanged.WasServed);

        // A card payer with a ticket but with HasPaid never set is also unserved.
        var unpaid = NewPassenger(PaymentTypes.Card);
        unpaid.GotTicket = true;
        Assert.False(unpaid.WasServed);
    }

    [Fact]
    public void ScammerIsNeverServedAndTicketRaisesScammerServedOnce()
    {
        EngineHost.Reset();
        // Each scam payment type, including None, is given a ticket, payment and change. The
        // scammer path must fire once and the ordinary served path never.
        foreach (var type in new[]
                 {
                     PaymentTypes.None, PaymentTypes.TravelPassIncorrect, PaymentTypes.CardInvalid, PaymentTypes.CashFake
                 })
        {
            var scammer = NewPassenger(type);
            // The counters are declared inside the loop, so each passenger's handlers count only
            // that passenger's events.
            int served = 0, scammerServed = 0;
            scammer.OnWasServed += _ => served++;
            scammer.OnScammerWasServed += _ => scammerServed++;

            scammer.GotTicket = true;
            scammer.HasPaid = true;
            scammer.GotChange = true;

            Assert.True(scammer.ScammerWasServed, type.ToString());
            Assert.False(scammer.WasServed, type.ToString());
            Assert.Equal((0, 1), (served, scammerServed));
        }
    }

    [Fact]
    public void DiscontentStaysBetweenZeroAndOne()
    {
        EngineHost.Reset();
        var passenger = NewPassenger(PaymentTypes.Cash);

        // Discontent is clamped to 0..1. Adding 0.4 gives 0.4, adding 5 more caps it at 1, and
        // taking away 5 floors it at 0.
        passenger.IncreaseDiscontent(.4f);
        Assert.Equal(.4f, passenger.Discontent, 4);
        passenger.IncreaseDiscontent(5f);
        Assert.Equal(1f, passenger.Discontent);
        passenger.DecreaseDiscontent(5f);
        Assert.Equal(0f, passenger.Discontent);
    }

    [Fact]
    public void TravelPassIsExpiredAfterItsDateAndBcYearsCountDown()
    {
        EngineHost.Reset();
        var pass = new GameObject("Pass").AddComponent<TravelPassUnit>();

        // The pass is still valid on its expiry day and expired from the next day.
        pass.Initialize(null, new DateTime(2000, 6, 1), false, false, false);
        Assert.False(pass.IsExpiredOn(new DateTime(2000, 6, 1)));
        Assert.True(pass.IsExpiredOn(new DateTime(2000, 6, 2)));

        // With the third argument true, the expiry year counts down. An expiry in year 500 has
        // passed by year 400 but has not yet come in year 600, the reverse of the ordinary case.
        pass.Initialize(null, new DateTime(500, 6, 1), true, false, false);
        Assert.True(pass.IsExpiredOn(new DateTime(400, 1, 1)));
        Assert.False(pass.IsExpiredOn(new DateTime(600, 12, 31)));
    }

    [Fact]
    public void ShowingExpiredPassMakesHolderIncorrect()
    {
        EngineHost.Reset();
        var socket = ScriptableObject.CreateInstance<PassengersManagerSocket>();
        var managerObject = new GameObject("Passengers");
        // The object is inactive when the component is added, so Unity does not run its Awake or
        // later start-up callbacks. The test relies only on the date fields set by reflection.
        managerObject.SetActive(false);
        var manager = managerObject.AddComponent<PassengersManager>();
        Set(manager, "currentYear", 2000);
        Set(manager, "currentMonth", 6);
        Set(manager, "currentDay", 1);
        socket.Instance = manager;

        // Gives a new pass with the given expiry to a new holder whose type is TravelPassCorrect
        // and who is linked to this manager. Setting ShowedTravelPass runs the expiry check, which
        // can change PaymentType.
        PaymentTypes AfterShowing(DateTime expiry)
        {
            var pass = new GameObject("Pass").AddComponent<TravelPassUnit>();
            pass.Initialize(null, expiry, false, false, false);
            var holder = NewPassenger(PaymentTypes.TravelPassCorrect);
            Set(holder, "passengersManagerSocket", socket);
            Set(holder, "_item", pass);
            holder.ShowedTravelPass = true;
            return holder.PaymentType;
        }

        // An expiry on the current day keeps the pass correct. An expiry one day earlier turns the
        // holder into TravelPassIncorrect.
        Assert.Equal(PaymentTypes.TravelPassCorrect, AfterShowing(new DateTime(2000, 6, 1)));
        Assert.Equal(PaymentTypes.TravelPassIncorrect, AfterShowing(new DateTime(2000, 5, 31)));
    }
}
