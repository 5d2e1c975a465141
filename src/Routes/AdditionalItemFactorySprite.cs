/*
 * Pairs an extra-item factory with the sprite shown for it.
 */
using System;
using UnityEngine;

namespace Routes
{
    [Serializable]
    public struct AdditionalItemFactorySprite
    {
        public Passengers.AdditionalItems.PassengerAdditionalItemsFactory Factory;
        public Sprite Sprite;
    }
}
