/*
 * Per-tab menu data: button, object and sprite to swap, first item, disabled flag.
 */
using System;
using UnityEngine;

namespace Menus
{
    [Serializable]
    public struct TabData
    {
        public TabButton TabButton;
        public GameObject ObjectToSwap;
        public Sprite SpriteToSwap;
        public GameObject FirstItem;
        public bool IsDisabled;
    }
}
