using UnityEngine;

namespace Passengers
{
    /// <summary>
    /// The passenger's open hand during handing: the drop target for change and tickets. Its
    /// outline is lit while the player's hand is over it.
    /// </summary>
    public class PassengerHand : MonoBehaviour
    {
        [SerializeField] private Collider col;
        [SerializeField] private Outline outline;

        public bool IsOutlined => outline && outline.enabled;

        public void TurnOnCollider()
        {
            col.enabled = true;
        }

        /// <summary>
        /// Also clears the outline, so a hand that can no longer be targeted never reads as
        /// outlined.
        /// </summary>
        public void TurnOffCollider()
        {
            col.enabled = false;
            if (outline)
            {
                outline.enabled = false;
            }
        }
    }
}
