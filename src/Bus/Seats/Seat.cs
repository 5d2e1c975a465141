/*
 * Holds a seat's two inspector-assigned transforms, one to sit down at and one to go to, plus an
 * occupancy flag that only outside callers set; the class itself never changes it.
 */
using System;
using Passengers;
using Shopkeepers;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Bus.Seats
{
    public class Seat : MonoBehaviour
    {
        [SerializeField] private Transform sitDownLocation;
        [SerializeField] private Transform goToLocation;

        private bool _isOccupied;

        #region Getters and setters

        public Transform SitDownLocation => sitDownLocation;
        public Transform GoToLocation => goToLocation;

        public bool IsOccupied
        {
            get { return _isOccupied; }
            set { _isOccupied = value; }
        }

        #endregion
        
    }
}
