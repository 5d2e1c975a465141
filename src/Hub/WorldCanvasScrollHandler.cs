using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Hub
{
    /// <summary>
    /// Scrolls a world-space ScrollRect from the scroll input (mouse wheel or gamepad stick). The
    /// hub screens enable it only while the player uses them.
    /// </summary>
    public class WorldCanvasScrollHandler : MonoBehaviour
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private InputActionReference scrollAction;
        /// <summary>
        /// Content pixels per unit of input per second.
        /// </summary>
        [SerializeField] private float scrollSpeed = 1000f;

        private void Update()
        {
            float input = scrollAction.action.ReadValue<Vector2>().y;
            if (Mathf.Approximately(input, 0f))
                return;

            // Content taller than the view; nothing to scroll otherwise.
            float scrollable = scrollRect.content.rect.height - scrollRect.viewport.rect.height;
            if (scrollable <= 0f)
                return;

            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(
                scrollRect.verticalNormalizedPosition + input * scrollSpeed * Time.deltaTime / scrollable);
        }
    }
}
