using System;
using UnityEngine;
using UnityEngine.Localization;

namespace Passengers.Items.TravelPass
{
    /// <summary>
    /// What a shown travel pass says, as the hand renders it. Which fields are visible depends on
    /// the route's pass variant.
    /// </summary>
    public class TravelPassEventArgs : EventArgs
    {
        public TravelPassEventArgs(string fullName, string dateOfBirth, Sprite avatarPhoto, string expireDate,
            LocalizedString sex, LocalizedString ageGroup, LocalizedString passengerType, Sprite[] allowedItems)
        {
            FullName = fullName;
            DateOfBirth = dateOfBirth;
            AvatarPhoto = avatarPhoto;
            ExpireDate = expireDate;
            Sex = sex;
            AgeGroup = ageGroup;
            PassengerType = passengerType;
            AllowedItems = allowedItems;
        }

        public string FullName { get; }
        public string DateOfBirth { get; }
        public Sprite AvatarPhoto { get; }
        public string ExpireDate { get; }
        public LocalizedString Sex { get; }
        public LocalizedString AgeGroup { get; }
        public LocalizedString PassengerType { get; }
        public Sprite[] AllowedItems { get; }
    }
}
