/*
 * Runs the tutorial step that teaches trading with the shopkeeper. It starts once the bus has
 * stopped and a shopkeeper is on board. After the passengers board, it shows the discontent bar's
 * shopkeeper threshold and prompts an interaction. It then walks the player through handing the
 * kuliok content to the shopkeeper and buying an item into the bag. Each stage highlights its
 * target with a glow and resets that glow once its wait condition holds. The shopkeeper is held in
 * its interaction until a sale, then barred from further interaction and removed.
 */
using Bus;
using Bus.Stops;
using Handing.Shop.SellableItems;
using Passengers;
using Shopkeepers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputAction;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequences 9")]
    public class TutorialActionsSequence9 : TutorialActionsSequence
    {
        [SerializeField]
        ShopkeeperManagerSocket shopkeeperManagerSocket;
        [SerializeField]
        InputActionReference interactAction;
        [SerializeField]
        InputActionReference interactionMainControlAction;
        [SerializeField]
        string interactTextKey;
        [SerializeField]
        string sellKuliokContentTextKey;
        [SerializeField]
        string buyItemTextKey;
        public override IEnumerator PerformActions()
        {
            BusUnit busUnit = tutorialManagerSocket.Instance.BusUnit;
            // Both conditions are needed because the shopkeeper in the bus is dereferenced right
            // after this wait.
            yield return new WaitUntil(() => busUnit.IsStopped && shopkeeperManagerSocket.Instance.ShopkeeperInBus != null);

            Bus.Stops.BusStop busStop = tutorialManagerSocket.Instance.BusStops.First(bs => bs.Index == busStopIndex);
            List<Passengers.Passenger> busStopPassengers = new List<Passengers.Passenger>(busStop.CurrentPassengers.Select(p => p.GetComponent<Passengers.Passenger>()));

            tutorialManagerSocket.Instance.BusUnit.OpenDoors(false);
            busStop.StartCoroutine(busStop.LeaveBus());
            busStop.StartCoroutine(busStop.GoIntoBus(busUnit));
            tutorialManagerSocket.Instance.BusUnit.ResetSpeed(true);

            // The shopkeeper cannot leave its interaction from here until a sale has happened; the
            // lock is released further down.
            shopkeeperManagerSocket.Instance.ShopkeeperInBus.CantCancelInteraction = true;
            yield return new WaitUntil(() => busStopPassengers.All(p => p.IsInBus));

            busUnit.StartCoroutine(AllowBusMovementWithDelay(busUnit));
            busUnit.StartCoroutine(ForbidBusMovementAfterStartMoving(busUnit));

            // includeInactive lets this find the bar even while its object is inactive.
            Passengers.DiscontentBar discontentBar = Object.FindObjectOfType<Passengers.DiscontentBar>(includeInactive: true);
            discontentBar.ShowShopkeeperThreshold();
            tutorialManagerSocket.Instance.PlayShopkeeperThresholdHint();

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { interactAction });
            tutorialManagerSocket.Instance.SetTutorialText(interactTextKey, true);

            yield return new WaitUntil(() => shopkeeperManagerSocket.Instance.ShopkeeperInBus.InInteraction);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { interactionMainControlAction });
            tutorialManagerSocket.Instance.SetTutorialText(sellKuliokContentTextKey, false);

            Bag.KuliokUnit kuliokUnit = Object.FindObjectOfType<Bag.KuliokUnit>();
            tutorialManagerSocket.Instance.SetGlowMaterial(kuliokUnit.gameObject);
            // Once the interaction has begun, the threshold hint stops and the shopkeeper's items
            // are hidden until RenderUnsoldItems shows them again.
            tutorialManagerSocket.Instance.StopShopkeeperThresholdHint();
            shopkeeperManagerSocket.Instance.ShopkeeperInBus.HideItems();
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.HandController.HoldingKuliokContent);
            tutorialManagerSocket.Instance.ResetGlowMaterial(kuliokUnit.gameObject);

            // The glow target is the object of the first skinned mesh renderer under the
            // shopkeeper, found even if inactive.
            GameObject shopkeeperBody = shopkeeperManagerSocket.Instance.ShopkeeperInBus.GetComponentInChildren<SkinnedMeshRenderer>(includeInactive: true).gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(shopkeeperBody);
            yield return new WaitUntil(() => shopkeeperManagerSocket.Instance.ShopkeeperInBus.TookKuliokContent);
            tutorialManagerSocket.Instance.ResetGlowMaterial(shopkeeperBody);

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { interactionMainControlAction });
            shopkeeperManagerSocket.Instance.ShopkeeperInBus.RenderUnsoldItems();
            // The sellable items are collected once, and this same list is used to reset their
            // glow, so items spawned later are never highlighted or reset.
            List<GameObject> sellableItems = Object.FindObjectsOfType<SellableItem>().Select(i => i.GetComponentInChildren<MeshRenderer>().gameObject).ToList();
            foreach (GameObject sellableItem in sellableItems)
            {
                tutorialManagerSocket.Instance.SetGlowMaterial(sellableItem.gameObject);
            }
            tutorialManagerSocket.Instance.SetTutorialText(buyItemTextKey, false);
            yield return new WaitUntil(() => tutorialManagerSocket.Instance.HandController.HoldingSellableItem);
            foreach (GameObject sellableItem in sellableItems)
            {
                tutorialManagerSocket.Instance.ResetGlowMaterial(sellableItem.gameObject);
            }
            // The bag renderer glows until the shopkeeper reports any item sold.
            GameObject bagUnit = Object.FindObjectOfType<Bag.BagUnit>(includeInactive: true).BagRenderer.gameObject;
            tutorialManagerSocket.Instance.SetGlowMaterial(bagUnit);
            yield return new WaitUntil(() => shopkeeperManagerSocket.Instance.ShopkeeperInBus.SoldAnyItem);
            tutorialManagerSocket.Instance.HideTutorialPanels();
            tutorialManagerSocket.Instance.ResetGlowMaterial(bagUnit);

            // The cancel lock is lifted only after a sale, and the step waits for the interaction
            // to end before forbidding new ones and removing the shopkeeper with a delay argument
            // of 1.
            shopkeeperManagerSocket.Instance.ShopkeeperInBus.CantCancelInteraction = false;
            yield return new WaitUntil(() => !shopkeeperManagerSocket.Instance.ShopkeeperInBus.InInteraction);

            shopkeeperManagerSocket.Instance.ShopkeeperInBus.ForbidInteraction();
            shopkeeperManagerSocket.Instance.ShopkeeperInBus.RemoveShopkeeperWithDelayWrapper(1f);

            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
