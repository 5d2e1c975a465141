/*
 * A flying cloud that passes both calls to the passenger: set starts its SetFliesCloud(false)
 * coroutine, and unset calls UnsetFliesCloud.
 */
using Passengers;
using UnityEngine;

namespace Utils
{
    public class FliesCloud : FlyingCloud
    {
        public override void SetFlyingCloud(Passenger passenger)
        {
            StartCoroutine(passenger.SetFliesCloud(false));
        }

        public override void UnsetFlyingCloud(Passenger passenger)
        {
            passenger.UnsetFliesCloud();
        }
    }
}
