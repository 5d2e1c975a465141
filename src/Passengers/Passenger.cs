using System;
using Passengers.AdditionalItems;
using UI.Remembering;
using UnityEngine;
using UnityEngine.Localization;
using Utils;
using Random = UnityEngine.Random;

namespace Passengers
{
    /// <summary>
    /// Numbers are given explicitly, so reordering or inserting entries does not change serialized
    /// values. Keep the existing numbers when adding items.
    /// </summary>
    [Serializable]
    public enum AdditionalItem
    {
        None = 0,
        Beer = 1,
        Speaker = 2,
        Torba = 3,
        Guitar = 4,
        Cane = 5,
        Baby = 6,
        Baban = 7,
        Jin = 8,
        Chicken = 9,
        AnimalFeedBag = 10,
        PicklesJar = 11,
        LeafBlower = 12,
        SmallUmbrella = 13,
        BeachBall = 14,
        Sunscreen = 15,
        Trident = 16,
        CornBucket = 17,
        Mouthwash = 18,
        OxygenTank = 19,
        TubeBorsch = 20,
        BlackHoleBag = 21,
        TeleportRemote = 22,
        Club = 23,
        DinoEgg = 24,
        ToxicFlower = 25,
        Torch = 26,
        Spear = 27,
        CrabBucket = 28,
        Pufferfish = 29,
        JellyfishJar = 30,
        SeaUrchin = 31,
        ReefBlower = 32,
    }
    
    /// <summary>
    /// Unset comes first in most of these enums, so a default-initialized field reads as Unset.
    /// </summary>
    [Serializable]
    public enum PassengerTypes { Unset, Human, Alien, Robot, Fishman, Crustacean }

    [Serializable]
    public enum DesireToSit { Unset, Stand, Sit }

    /// <summary>
    /// No Unset here, so the default value is Male.
    /// </summary>
    [Serializable]
    public enum Sex { Male, Female }

    [Serializable]
    public enum AgeGroups { Unset, Child, Adult, Older }

    /// <summary>
    /// Unset is the default; besides Cash, Card and None there are invalid and fake variants.
    /// </summary>
    [Serializable]
    public enum PaymentTypes
    {
        Unset,
        Cash,
        Card,
        None,
        TravelPassCorrect,
        TravelPassIncorrect,
        CardInvalid,
        CashFake
    }
    
    [Serializable]
    public enum PayingMethods { Unset, Avoid, Immediate, Wait }

    /// <summary>
    /// None is the default value.
    /// </summary>
    [Serializable]
    public enum RouteType
        { None, Suburbs, Countryside, Beach, Space, Prehistoric, Underwater }
}
