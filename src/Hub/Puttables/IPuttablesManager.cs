/*
 * Contract for placing items: a decorating state, spawning a placement ghost from a prefab and its
 * UI entry, unlocking and checking items by string id, and removing placed items. Events report
 * each step of the ghost's life and failed placements.
 */
using System; 

namespace Hub.Puttables
{
    public interface IPuttablesManager
    {
        event Action OnPuttableGhostSpawned, 
            OnPuttableGhostDestroyed,
            OnPuttableGhostPut,
            OnUnableToPutPuttable,
            OnPuttableRemoved;
        
        void ActivateDecoratingState();
        void ActivateRegularState();
        void SpawnPuttableGhost(PuttableItem puttablePrefab, PuttableUI puttableUI, 
            bool isOnFloor, bool ignoreCornersWhenPutting);
        
        void UnlockAllPuttablesTemp();
        void UnlockPuttable(string puttableId);
        bool IsPuttableUnlocked(string puttableId);
        bool IsPuttableUpgrade(string puttableId);
        void RemovePuttable(PuttableData puttableData);
    }
}
