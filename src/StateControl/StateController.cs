/*
 * Switches the player between interaction modes by turning on at most one mode controller and
 * setting shared UI and body parts to match. ChangeState records the new state, then a single
 * branch sets the enabled flag of each controller, both interaction views, the interactable
 * raycast, the route and discontent bars, the leg attack and the hands. The regular, dialogue,
 * fight, shop and stunned branches finish by raising their own event; the hub object and
 * decorating branches raise none.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using UnityEngine.UIElements;
using Decorating;
using Fight;
using Handing.Dialogue;
using Handing.Shop;
using Hub;
using Passengers;
using Player;
using Player.Leg;
using Routes;
using Utils;

namespace StateControl
{
    public class StateController : MonoBehaviour
    {
        [SerializeField] private PlayerController regularStateScript;
        [SerializeField] private DialogueController dialogueStateScript;
        [SerializeField] private FightController fightStateScript;
        [SerializeField] private ShopController shopStateScript;
        [SerializeField] private HubObjectController hubObjectStateScript;
        [SerializeField] private DecoratingController decoratingStateScript;
        [SerializeField] private NPCInteractionView npcInteractionView;
        [SerializeField] private HubObjectInteractionView hubObjectInteractionView;
        [SerializeField] private InteractableRaycast interactableRaycast;
        /// <summary>
        /// Optional references: every branch null-checks the bars, so a scene may leave any of them
        /// unassigned.
        /// </summary>
        [SerializeField] private Routebar routebar;
        [SerializeField] private Routebar shortRoutebar;
        [SerializeField] private DiscontentBar discontentBar;
        [SerializeField] private LegAttack legAttack;
        [SerializeField] private GameObject hands;
        
        /// <summary>
        /// Set before any component changes, so handlers of the state events read the new value
        /// through CurrentState.
        /// </summary>
        private States _currentState;
        public States CurrentState => _currentState;

        public event Action OnRegularState;
        public event Action OnDialogueState;
        public event Action OnFightState;
        public event Action OnShopState;
        public event Action OnStunnedState;

        /// <summary>
        /// Each branch sets every flag it handles, so the result doesn't depend on the previous
        /// state. activeInteractable is read only by the dialogue, fight, shop and hub object
        /// branches. A value that matches no branch still updates CurrentState but changes nothing
        /// else.
        /// </summary>
        public void ChangeState(States newState, IInteractable activeInteractable = null)
        {
            _currentState = newState;
            if (_currentState == States.RegularState)
            {
                npcInteractionView.enabled = false;
                hubObjectInteractionView.enabled = false;
                dialogueStateScript.enabled = false;
                regularStateScript.enabled = true;
                fightStateScript.enabled = false;
                shopStateScript.enabled = false;
                hubObjectStateScript.enabled = false;
                decoratingStateScript.enabled = false;
                // Only this branch turns the interactable raycast on.
                interactableRaycast.enabled = true;
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(true);
                }

                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(true);
                }

                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(true);
                }
                
                // Both the leg attack component and its object are active only here; decorating
                // shows the object but keeps the component off.
                legAttack.enabled = true;
                legAttack.gameObject.SetActive(true);
                hands.gameObject.SetActive(true);

                OnRegularState?.Invoke();
            }
            else if (_currentState == States.DialogueState)
            {
                hubObjectInteractionView.enabled = false;
                regularStateScript.enabled = false;
                dialogueStateScript.enabled = true;
                fightStateScript.enabled = false;
                shopStateScript.enabled = false;
                hubObjectStateScript.enabled = false;
                decoratingStateScript.enabled = false;
                npcInteractionView.enabled = false;
                // Turning the view off and then on makes Unity run OnDisable and OnEnable even if
                // the view was already on, so it restarts. ActiveNpc is assigned after this, so
                // OnEnable still sees the previous NPC.
                npcInteractionView.enabled = true;
                // An explicit cast: null passes through, and an interactable of another type
                // throws InvalidCastException.
                npcInteractionView.ActiveNpc = (NPCs.InteractableNPC) activeInteractable;
                interactableRaycast.enabled = false;
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(false);
                }
                
                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(false);
                }
                
                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(false);
                }
                
                // The leg attack and hands are hidden in the dialogue, fight, shop, hub object and
                // stunned states.
                legAttack.enabled = false;
                legAttack.gameObject.SetActive(false);
                hands.gameObject.SetActive(false);
                OnDialogueState?.Invoke();
            }
            else if (_currentState == States.FightState)
            {
                hubObjectInteractionView.enabled = false;
                regularStateScript.enabled = false;
                dialogueStateScript.enabled = false;
                fightStateScript.enabled = true;
                shopStateScript.enabled = false;
                hubObjectStateScript.enabled = false;
                decoratingStateScript.enabled = false;
                npcInteractionView.enabled = false;
                // Same restart of the NPC view as in dialogue, this time aimed at the NPC being
                // fought.
                npcInteractionView.enabled = true;
                npcInteractionView.ActiveNpc = (NPCs.InteractableNPC) activeInteractable;
                interactableRaycast.enabled = false;
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(false);
                }
                
                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(false);
                }
                
                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(false);
                }
                
                legAttack.enabled = false;
                legAttack.gameObject.SetActive(false);
                hands.gameObject.SetActive(false);
                OnFightState?.Invoke();
            }
            else if (_currentState == States.ShopState)
            {
                hubObjectInteractionView.enabled = false;
                regularStateScript.enabled = false;
                dialogueStateScript.enabled = false;
                fightStateScript.enabled = false;
                shopStateScript.enabled = true;
                hubObjectStateScript.enabled = false;
                decoratingStateScript.enabled = false;
                npcInteractionView.enabled = false;
                // Same restart for the shopkeeper, so shop handlers run with the shop controller
                // on and the view already targeted.
                npcInteractionView.enabled = true;
                npcInteractionView.ActiveNpc = (NPCs.InteractableNPC) activeInteractable;
                interactableRaycast.enabled = false;
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(false);
                }
                
                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(false);
                }
                
                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(false);
                }
                
                legAttack.enabled = false;
                legAttack.gameObject.SetActive(false);
                hands.gameObject.SetActive(false);
                OnShopState?.Invoke();
            }
            else if (_currentState == States.HubObjectState)
            {
                npcInteractionView.enabled = false;
                regularStateScript.enabled = false;
                dialogueStateScript.enabled = false;
                fightStateScript.enabled = false;
                shopStateScript.enabled = false;
                hubObjectStateScript.enabled = true;
                decoratingStateScript.enabled = false;
                // Needs a non-null InteractableHubObject: null makes reading WithHanding throw,
                // and any other type fails the cast.
                hubObjectStateScript.WithHanding = ((InteractableHubObject) activeInteractable).WithHanding;
                hubObjectInteractionView.ActiveHubObject = (InteractableHubObject) activeInteractable;
                // Unlike the NPC branches, the target is set before the off/on restart, so the
                // view's OnEnable already sees the new hub object.
                hubObjectInteractionView.enabled = false;
                hubObjectInteractionView.enabled = true;
                interactableRaycast.enabled = false;
                
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(false);
                }
                
                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(false);
                }
                
                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(false);
                }
                
                legAttack.enabled = false;
                legAttack.gameObject.SetActive(false);
                // No event follows for the hub object state.
                hands.gameObject.SetActive(false);
            }
            else if (_currentState == States.DecoratingState)
            {
                npcInteractionView.enabled = false;
                hubObjectInteractionView.enabled = false;
                regularStateScript.enabled = false;
                dialogueStateScript.enabled = false;
                fightStateScript.enabled = false;
                shopStateScript.enabled = false;
                hubObjectStateScript.enabled = false;
                // Only the decorating controller runs here, and no event is raised.
                decoratingStateScript.enabled = true;
                interactableRaycast.enabled = false;
                
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(false);
                }
                
                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(false);
                }

                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(false);
                }
                
                legAttack.enabled = false;
                // The leg object and hands stay visible while the attack component is off.
                legAttack.gameObject.SetActive(true);
                hands.gameObject.SetActive(true);
            }
            else if (_currentState == States.StunnedState)
            {
                // Every mode controller and the raycast are off, yet the route and discontent bars
                // stay on screen as in the regular state.
                npcInteractionView.enabled = false;
                hubObjectInteractionView.enabled = false;
                regularStateScript.enabled = false;
                dialogueStateScript.enabled = false;
                fightStateScript.enabled = false;
                shopStateScript.enabled = false;
                hubObjectStateScript.enabled = false;
                decoratingStateScript.enabled = false;
                interactableRaycast.enabled = false;
                
                if (routebar != null)
                {
                    routebar.gameObject.SetActive(true);
                }
                
                if (shortRoutebar != null)
                {
                    shortRoutebar.gameObject.SetActive(true);
                }
                
                if (discontentBar != null)
                {
                    discontentBar.gameObject.SetActive(true);
                }
                
                legAttack.enabled = false;
                legAttack.gameObject.SetActive(false);
                hands.gameObject.SetActive(false);
                // Raised after all components are set, so handlers see the stunned setup in place.
                OnStunnedState?.Invoke();
            }
        }
    }
}
