using Utils;

namespace Passengers.Items
{
    /// <summary>
    /// The payment item a passenger holds out (cash, card or travel pass).
    /// </summary>
    public abstract class PassengerItem : TakeableItem
    {
        /// <summary>
        /// True while the hand is over the item, i.e. it is the current drop or take target.
        /// </summary>
        public bool IsOutlined => outline && outline.enabled;
    }
}
