/*
 * Marks matching pickupable items as in water while their colliders are inside this trigger, and
 * tracks flying passengers inside it toward an achievement. The item types to match come from the
 * PickupableItem components on waterBehaviourObjects and are compared by exact runtime type. A
 * passenger is added on enter and removed on exit or when its animator is enabled again. Update
 * unlocks the achievement once ten are tracked, and after that passenger tracking is skipped.
 * PumpWater passes its force on to the parent BusUnit found in Start.
 */
using System.Collections.Generic;
using System;
using Bus;
using Passengers;
using UnityEngine;
using Pickupables;
using Object = UnityEngine.Object;

namespace Utils.Triggers
{
    public class WaterSurfaceTrigger : MonoBehaviour
    {
        [SerializeField] private LayerMask passengersMask;
        [SerializeField] private LayerMask pickupablesMask;

        [SerializeField] private GameObject[] waterBehaviourObjects;
        private List<Type> _waterBehaviourTypes;

        private List<Passenger> _floatingPassengers = new List<Passenger>();

        private BusUnit _busUnit;

        private void Awake()
        {
            _waterBehaviourTypes = new List<Type>();
            for (int i = 0; i < waterBehaviourObjects.Length; i++)
            {
                // Stores each object's concrete component type. A subclass of a listed type is
                // therefore not matched by Contains.
                _waterBehaviourTypes.Add(waterBehaviourObjects[i].GetComponent<PickupableItem>().GetType());
            }
        }

        private void Start()
        {
            _busUnit = GetComponentInParent<BusUnit>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if ((pickupablesMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var pickupableItem = other.GetComponentInParent<PickupableItem>();
                var pickupableItemType = pickupableItem.GetType();
                if (_waterBehaviourTypes.Contains(pickupableItemType))
                {
                    pickupableItem.IsInWater = true;
                }
            }

            // This check comes after the item handling, so items keep their water state after the
            // achievement is unlocked.
            if (SteamManager.Instance.IsAchievementUnlocked("ACH_10_PASSENGERS_FLOATING"))
            {
                return;
            }

            if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var passenger = other.GetComponentInParent<Passenger>();
                // A passenger is tracked only when it is inside the bus, flying and not already in
                // the list, so a passenger with several colliders is added once.
                if (passenger == null || (passenger != null && !passenger.IsInBus) || (passenger != null && _floatingPassengers.Contains(passenger)) || (passenger != null && !passenger.IsFlying))
                    return;

                _floatingPassengers.Add(passenger);
                
                // The handler is declared as null first so the lambda can refer to itself and
                // unsubscribe after removing the passenger.
                Action handler = null;
                handler = () =>
                {
                    if (_floatingPassengers.Remove(passenger))
                    {
                        passenger.OnAnimatorEnabled -= handler;
                    }
                };
                
                passenger.OnAnimatorEnabled += handler;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if ((pickupablesMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var pickupableItem = other.GetComponentInParent<PickupableItem>();
                var pickupableItemType = pickupableItem.GetType();
                if (_waterBehaviourTypes.Contains(pickupableItemType))
                {
                    pickupableItem.IsInWater = false;
                }
            }

            if (SteamManager.Instance.IsAchievementUnlocked("ACH_10_PASSENGERS_FLOATING"))
            {
                return;
            }

            if ((passengersMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var passenger = other.GetComponentInParent<Passenger>();
                // Exit removes a passenger only if it is still tracked, inside the bus and flying.
                if (passenger == null || (passenger != null && !passenger.IsInBus) || (passenger != null && !_floatingPassengers.Contains(passenger)) || (passenger != null && !passenger.IsFlying))
                    return;
                
                _floatingPassengers.Remove(passenger);
            }
        }

        private void Update()
        {
            if (SteamManager.Instance.IsAchievementUnlocked("ACH_10_PASSENGERS_FLOATING"))
            {
                return;
            }

            // Ten or more tracked passengers unlocks the achievement. Once it is unlocked, the
            // early return stops these checks.
            if (_floatingPassengers.Count >= 10)
            {
                SteamManager.Instance.UnlockAchievement("ACH_10_PASSENGERS_FLOATING");
            }
        }

        public void PumpWater(float force)
        {
            _busUnit.PumpWater(force);
        }
    }
}
