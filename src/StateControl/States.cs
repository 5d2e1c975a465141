/*
 * Player control states, with RegularState first so it is the default value.
 */
using System;

namespace StateControl
{
    [Serializable]
    public enum States
    {
        RegularState,
        DialogueState,
        FightState,
        ShopState,
        HubObjectState,
        DecoratingState,
        StunnedState
    }
}
