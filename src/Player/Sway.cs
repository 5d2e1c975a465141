using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    /// <summary>
    /// Lets the hands lag behind the view: look input pushes them the opposite way, and they ease
    /// back to their rest pose. The camera controller enables it only while the player can look.
    /// </summary>
    public class Sway : MonoBehaviour
    {
        [SerializeField] private InputActionReference lookAction;
        [SerializeField] private float positionAmount = 0.002f;
        [SerializeField] private float maxPositionOffset = 0.05f;
        [SerializeField] private float rotationAmount = 0.5f;
        [SerializeField] private float maxRotationOffset = 6f;
        [SerializeField] private float smoothness = 8f;

        private Vector3 _restPosition;
        private Quaternion _restRotation;

        private void Awake()
        {
            _restPosition = transform.localPosition;
            _restRotation = transform.localRotation;
        }

        /// <summary>
        /// Back to rest at once, so a disabled sway leaves no offset behind.
        /// </summary>
        private void OnDisable()
        {
            transform.localPosition = _restPosition;
            transform.localRotation = _restRotation;
        }

        private void Update()
        {
            var look = lookAction.action.ReadValue<Vector2>();

            var positionOffset = new Vector3(
                Mathf.Clamp(-look.x * positionAmount, -maxPositionOffset, maxPositionOffset),
                Mathf.Clamp(-look.y * positionAmount, -maxPositionOffset, maxPositionOffset),
                0f);
            var rotationOffset = Quaternion.Euler(
                Mathf.Clamp(look.y * rotationAmount, -maxRotationOffset, maxRotationOffset),
                Mathf.Clamp(-look.x * rotationAmount, -maxRotationOffset, maxRotationOffset),
                0f);

            float t = smoothness * Time.deltaTime;
            transform.localPosition = Vector3.Lerp(transform.localPosition, _restPosition + positionOffset, t);
            transform.localRotation = Quaternion.Slerp(transform.localRotation, _restRotation * rotationOffset, t);
        }
    }
}
