/*
 * A decal trigger that changes the speed of NPC passengers and the player while they stand on it,
 * and restores them on exit. Affected NPCs and the player are tracked so that OnDestroy can
 * restore anyone still inside when the decal goes away.
 */
using System.Collections.Generic;
using NPCs;
using Passengers;
using Player;
using UnityEngine;

namespace Utils
{
    public class SpeedModifyingDecal : CleanableDecal
    {
        [SerializeField] private float npsSpeedModifier;
        [SerializeField] private float playerSpeedModifier;
        
        private List<NpcAIBase> _npcsAffected = new List<NpcAIBase>();
        private PlayerController _playerAffected = null;
        
        public override void OnTriggerEnter(Collider other)
        {
            // A collider matches when the bit at its layer index is set in the mask.
            if ((npcsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var npcAI = other.GetComponent<NpcAIBase>();
                // Only NPCs that carry a Passenger component are affected. The early return also
                // skips the base handler for any other NPC collider.
                if (other.GetComponent<Passenger>() == null)
                {
                    return;
                }
                npcAI.ModifyShadowAgentSpeed(npsSpeedModifier);
                _npcsAffected.Add(npcAI);
            }
            if ((playerMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var playerController = other.GetComponent<PlayerController>();
                playerController.ChangeSpeedModifier(playerSpeedModifier);
                _playerAffected = playerController;
            }
            base.OnTriggerEnter(other);
        }

        public override void OnTriggerExit(Collider other)
        {
            if ((npcsMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                var npcAI = other.GetComponent<NpcAIBase>();
                npcAI.RefreshShadowAgentSpeedToCurrent();
                // Remove takes out only one list entry per exit.
                _npcsAffected.Remove(npcAI);
            }
            
            if ((playerMask.value & (1 << other.transform.gameObject.layer)) > 0)
            {
                other.GetComponent<PlayerController>().RefreshSpeedModifier();
                _playerAffected = null;
            }
            base.OnTriggerExit(other);
        }

        /// <summary>
        /// Every tracked NPC and the player is reset here, so none of them keeps the modified speed
        /// once the decal is gone.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var npcAI in _npcsAffected)
            {
                npcAI.RefreshShadowAgentSpeedToCurrent();
            }
            // Unity's bool conversion is false for a null or destroyed controller, so a destroyed
            // player is skipped.
            if (_playerAffected)
            {
                _playerAffected.RefreshSpeedModifier();
                _playerAffected = null;
            }
        }
    }
}
