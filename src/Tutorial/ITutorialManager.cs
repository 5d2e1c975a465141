/*
 * Contract for the tutorial's UI and hints: text panels fed by localization keys and input action
 * bindings, a progress panel, glow highlighting on scene objects, paired play and stop calls for
 * each hint, and two tutorial panels with two windows each. It also exposes the bus, its stops,
 * and the hand and dialogue controllers the tutorial steps work with.
 */
using System.Collections.Generic;
using Bus;
using Bus.Stops;
using Handing;
using Handing.Dialogue;
using Menus;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Tutorial
{
    public interface ITutorialManager
    {
        void SetTutorialTextInputs(InputActionReference[] actions);
        /// <summary>
        /// textKey is a localization key; atBottom picks where the panel sits (default: the right panel).
        /// </summary>
        void SetTutorialText(string textKey, bool atBottom = false);
        void HideTutorialPanels();
        void HideProgressPanel();
        void ShowProgressPanel();
        /// <summary>
        /// The value and its maximum are passed separately, so the panel gets both the count and
        /// its limit.
        /// </summary>
        void UpdateProgress(int value, int maxValue);

        void SetGlowMaterial(GameObject obj);
        void ResetGlowMaterial(GameObject obj);
        
        void PlayLowerScreenHint();
        void StopLowerScreenHint();

        void PlayRoutebarHint();
        void StopRoutebarHint();
        
        void PlayDiscontentBarHint();
        void StopDiscontentBarHint();

        void PlayChangeHint();
        void StopChangeHint();

        void PlayTravelPassHint();
        void StopTravelPassHint();

        /// <summary>
        /// The two flags choose which parts of the falsified-pass hint play: the expiry date, the
        /// avatar, or both.
        /// </summary>
        void PlayTravelPassFalsifiedHint(bool expireDateHint, bool avatarHint);
        void StopTravelPassFalsifiedHint();

        void PlayShopkeeperThresholdHint();
        void StopShopkeeperThresholdHint();

        void PlayControllerThresholdHint();
        void StopControllerThresholdHint();

        void ShowControllerTutorialPanel();
        void HideControllerTutorialPanel();
        void ShowControllerTutorialFirstWindow();
        void ShowControllerTutorialSecondWindow();
        
        void ShowChangeTutorialPanel();
        void HideChangeTutorialPanel();
        void ShowChangeTutorialFirstWindow();
        void ShowChangeTutorialSecondWindow();
        /// <summary>
        /// Fills the second change window with the bindings of the given actions.
        /// </summary>
        void PutKeyBindingsIntoChangeTutorialSecondWindow(InputActionReference[] actions);

        BusUnit BusUnit { get; }
        List<BusStop> BusStops { get; }
        HandController HandController { get; }
        DialogueController DialogueController { get; }
    }
}
