/*
 * Serializable fight action data: an action type, an animator trigger name and, for each hand, a
 * sprite with its default position and rotation angle. FightActionType lists the punches and the
 * block, each with a failed variant.
 */
using System;
using UnityEngine;

namespace Fight
{
    [Serializable]
    public struct FightAction
    {
        public FightActionType fightActionType;
        public string animatorAppearTrigger;
        [Header("Left Hand")]
        public Sprite leftSprite;
        public Vector3 defaultLeftPosition;
        public float defaultLeftRotationAngle;
        [Header("Right Hand")]
        public Sprite rightSprite;
        public Vector3 defaultRightPosition;
        public float defaultRightRotationAngle;
    }
    
    public enum FightActionType
    {
        Default,
        PunchLeft,
        PunchRight,
        Block,
        FailedPunchLeft,
        FailedPunchRight,
        FailedBlock
    }
}
