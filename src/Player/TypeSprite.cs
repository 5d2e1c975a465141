/*
 * Per-type interaction display settings: a prefab, the interact sprite, and flags for outline,
 * base type and an extra interact key.
 */
using System;
using UnityEngine;

namespace Player
{
    [Serializable]
    public struct TypeSprite
    {
        public GameObject ObjectPrefab;
        public Sprite InteractSprite;
        public bool EnableOutline;
        public bool UseBaseType;
        public bool UseAdditionalInteractKey;
    }
}
