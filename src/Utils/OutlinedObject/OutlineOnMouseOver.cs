/*
 * Turns the Outline on while a ray from the main camera through the screen point given by
 * HandController.Position hits this object, and turns it off when the ray stops hitting it. The
 * check runs every frame in Update. The ray is limited to maxDistance and layerMask. A pointer
 * over a UI element counts as not over the object.
 */
using Handing;
using Menus;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils.OutlinedObject
{
    public class OutlineOnMouseOver : MonoBehaviour
    {
        private Camera _mainCam;
        [SerializeField] private Outline outline;
        [SerializeField] private LayerMask layerMask;
        [SerializeField] private float maxDistance;
        private HandController _handController;
        public bool IsOutlined => outline.enabled;

        private void Awake()
        {
            _handController = FindObjectOfType<HandController>();
            _mainCam = Camera.main;
        }

        private void Update()
        {
            if (!outline.enabled && IsMouseOver())
            {
                outline.enabled = true;
            }else if (outline.enabled && !IsMouseOver())
            {
                outline.enabled = false;
            }
        }

        private bool IsMouseOver()
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }
            var ray = _mainCam.ScreenPointToRay(_handController.Position);
            var hits = Physics.RaycastAll(ray, maxDistance, layerMask);
            foreach (var hit in hits)
            {
                // Only a collider on this exact GameObject counts, so a hit on a child's collider
                // leaves the outline off.
                if (gameObject == hit.collider.gameObject)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnDisable()
        {
            // Update stops running while the component is disabled, so the outline is cleared here
            // to keep it from staying on.
            outline.enabled = false;
        }
    }
}
