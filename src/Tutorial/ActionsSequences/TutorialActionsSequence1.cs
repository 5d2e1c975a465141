/*
 * Opening tutorial step: with leg attacks switched off, it shows two text prompts that each need a
 * proceed press, flashing the route bar hint during the second. It then asks the player to walk
 * and then sprint, moving on only when the PlayerController reports each. Each prompt is set by
 * passing the input actions to display before the text key. At the end it hides the panels and
 * speeds up the bus.
 */
using System.Collections;

using Player;
using Player.Leg;

using UnityEngine;
using UnityEngine.InputSystem;

namespace Tutorial.ActionsSequences
{
    [CreateAssetMenu(menuName = "Scriptable Objects/Tutorial Actions/Tutorial Actions Sequence 1")]
    public class TutorialActionsSequence1 : TutorialActionsSequence
    {
        [SerializeField] private InputActionReference proceedAction;
        [SerializeField] private InputActionReference moveAction;
        [SerializeField] private InputActionReference sprintAction;

        [SerializeField] private string start1TextKey;
        [SerializeField] private string start2TextKey;
        [SerializeField] private string moveTextKey;
        [SerializeField] private string sprintTextKey;

        public override IEnumerator PerformActions()
        {
            FindObjectOfType<LegAttack>().CanAttack = false;

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { proceedAction });
            tutorialManagerSocket.Instance.SetTutorialText(start1TextKey, true);
            // The one-second realtime wait keeps each prompt up for at least that long before a
            // proceed press can advance it, and it counts unscaled time, so Time.timeScale does
            // not stretch it.
            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => proceedAction.action.triggered);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { proceedAction });
            tutorialManagerSocket.Instance.SetTutorialText(start2TextKey, true);
            tutorialManagerSocket.Instance.PlayRoutebarHint();
            yield return new WaitForSecondsRealtime(1);
            yield return new WaitUntil(() => proceedAction.action.triggered);
            tutorialManagerSocket.Instance.StopRoutebarHint();

            tutorialManagerSocket.Instance.SetTutorialTextInputs(new InputActionReference[] { moveAction });
            tutorialManagerSocket.Instance.SetTutorialText(moveTextKey, true);

            // FindObjectOfType runs inside the predicate, so the scene is searched every frame
            // until the player moves, and a PlayerController is expected to exist.
            yield return new WaitUntil(() => FindObjectOfType<PlayerController>().IsMoving);
            tutorialManagerSocket.Instance.SetTutorialTextInputs(new[] { sprintAction });
            tutorialManagerSocket.Instance.SetTutorialText(sprintTextKey, true);
            yield return new WaitUntil(() => FindObjectOfType<PlayerController>().IsRunning);

            tutorialManagerSocket.Instance.HideTutorialPanels();

            tutorialManagerSocket.Instance.BusUnit.IncreaseSpeed();
        }
    }
}
