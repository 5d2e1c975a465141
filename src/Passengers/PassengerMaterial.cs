using UnityEngine;

namespace Passengers
{
    /// <summary>
    /// Swaps the passenger's body materials for the x-ray glasses: scammers and ticketless riders
    /// glow in one material, everyone else in the other.
    /// </summary>
    public class PassengerMaterial : MonoBehaviour
    {
        [SerializeField] private Passenger passenger;
        [SerializeField] private Renderer[] bodyRenderers;
        [SerializeField] private Material xrayLegalMaterial;
        [SerializeField] private Material xrayScammerMaterial;

        private Material[][] _defaultMaterials;
        private bool _xraySet;

        private void Awake()
        {
            _defaultMaterials = new Material[bodyRenderers.Length][];
            for (var i = 0; i < bodyRenderers.Length; i++)
            {
                _defaultMaterials[i] = bodyRenderers[i].sharedMaterials;
            }
        }

        public void SetXrayMaterial()
        {
            var material = passenger.IsScammerOrNoTicket ? xrayScammerMaterial : xrayLegalMaterial;
            foreach (var bodyRenderer in bodyRenderers)
            {
                var materials = new Material[bodyRenderer.sharedMaterials.Length];
                for (var i = 0; i < materials.Length; i++)
                {
                    materials[i] = material;
                }

                bodyRenderer.sharedMaterials = materials;
            }

            _xraySet = true;
        }

        /// <summary>
        /// Restores the materials taken in Awake. With onlyIfSet, a passenger that never got the
        /// x-ray material (e.g. it was in an interaction) is left alone.
        /// </summary>
        public void UnsetXrayMaterial(bool onlyIfSet)
        {
            if (onlyIfSet && !_xraySet)
            {
                return;
            }

            for (var i = 0; i < bodyRenderers.Length; i++)
            {
                bodyRenderers[i].sharedMaterials = _defaultMaterials[i];
            }

            _xraySet = false;
        }
    }
}
