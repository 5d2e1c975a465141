/*
 * Exposes three inspector-assigned values of a scene object as read-only properties: a route type,
 * a bus stop reference and a corner flag.
 */
using UnityEngine;
using Bus.Stops;
using Passengers;

namespace Endless
{
    public class EndlessChunk : MonoBehaviour
    {
        [SerializeField]
        private RouteType routeType;

        [SerializeField]
        private BusStop busStop;

        [SerializeField]
        private bool isCorner;
        

        public RouteType RouteType => routeType;
        public BusStop BusStop => busStop;
        public bool IsCorner => isCorner;
    }
}
