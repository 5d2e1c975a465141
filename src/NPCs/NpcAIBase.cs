/*
 * Lets callers adjust an NPC's shadow-agent speeds without knowing NpcAI's generic controller
 * types. The Change methods set a current value, the Refresh methods restore it,
 * ModifyShadowAgentSpeed scales the live speed and the water modifier multiplies the current
 * speed.
 */
using UnityEngine;

namespace NPCs
{
    public abstract class NpcAIBase : MonoBehaviour
    {
        public abstract void ChangeCurrentShadowAgentSpeed(float modifier);
        public abstract void ModifyShadowAgentSpeed(float modifier);
        public abstract void RefreshShadowAgentSpeedToCurrent();
        public abstract void RefreshCurrentShadowAgentSpeedToDefault();
        public abstract void ChangeCurrentShadowAgentAngularSpeed(float modifier);
        public abstract void RefreshCurrentShadowAgentAngularSpeedToDefault();
        public abstract void ChangeCurrentSpeedsToFliesCloud();
        public abstract void ChangeCurrentSpeedsToToxicCloud();
        public abstract void RefreshCurrentSpeedsToDefault();
        public abstract void ChangeWaterSlowdownModifier(float modifier);
    }
}
