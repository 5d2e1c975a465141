using System;
using Passengers.AdditionalItems;
using Pickupables;

namespace Passengers
{
    /// <summary>
    /// A fixed passenger a bus stop spawns instead of random ones; every choice is set in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class PassengerTypeToSpawn
    {
        public PassengerData Type;
        public PayingMethods PayingMethod;
        public DesireToSit DesireToSit;
        public PaymentTypes PaymentType;
        public PassengerAdditionalItemsFactory AdditionalItemsFactory;
        public ValuablePickupableItem ValuablePickupableItem;
    }
}
