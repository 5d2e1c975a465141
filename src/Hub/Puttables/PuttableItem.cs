/*
 * Tints one puttable object to show whether it can be put down, and lets it be removed by
 * interaction once enabled. Tinting swaps the material at materialToChangeIndex on every renderer
 * to the default or translucent material and then colours it. Interact is ignored until the
 * SetIsInteractable coroutine ends. It then raises OnRemoved, destroys the object and calls the
 * PuttableUI given through SetPuttableUI, so that must be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;
namespace Hub.Puttables
{
    public class PuttableItem : MonoBehaviour, IInteractable
    {
        [SerializeField]
        Material defaultMaterial;

        [SerializeField]
        Material translucentMaterial;

        [SerializeField]
        Color defaultColor;

        [SerializeField]
        Color unableToPutColor;

        [SerializeField]
        Color ableToPutColor;

        [SerializeField]
        MeshRenderer[] meshRenderers;

        public GameObject InGamePrefab => inGamePrefab;
        [SerializeField]
        GameObject inGamePrefab;

        /// <summary>
        /// Not serialized; these two flags start false and are set at runtime through the
        /// properties.
        /// </summary>
        bool isOnFloor;
        public bool IsOnFloor { get => isOnFloor; set => isOnFloor = value; }

        bool ignoreCornersWhenPutting;
        public bool IgnoreCornersWhenPutting { get => ignoreCornersWhenPutting; set => ignoreCornersWhenPutting = value; }

        [SerializeField]
        LayerMask puttableLayerMask;
        public LayerMask PuttableLayerMask => puttableLayerMask;

        [SerializeField]
        LayerMask puttableBlockingLayersMask;
        public LayerMask PuttableBlockingLayersMask => puttableBlockingLayersMask;

        [SerializeField]
        LayerMask puttableItemLayerMask;
        public LayerMask PuttableItemLayerMask => puttableItemLayerMask;

        [SerializeField]
        float ghostDistance;
        public float GhostDistance => ghostDistance;

        bool _isInteractable;
        public bool IsInteractable => _isInteractable;

        /// <summary>
        /// Fixed IInteractable answers: the interaction is free and instant, not a hold.
        /// </summary>
        public int InteractCost => 0;

        public bool IsHold => false;

        public float HoldTime => 0;

        PuttableUI _puttableUI;
        PuttableData _data;
        public PuttableData Data => _data;

        public event Action OnRemoved;

        void Start()
        {
            SetDefaultMaterial();
        }

        /// <summary>
        /// Must be run with StartCoroutine; with a delay of 0.5 the flag turns true after half a
        /// second of scaled time, and nothing here turns it back off.
        /// </summary>
        public IEnumerator SetIsInteractable(float delay)
        {
            yield return new WaitForSeconds(delay);
            _isInteractable = true;
        }

        /// <summary>
        /// Index into each renderer's materials array; it must be in range for every renderer in
        /// meshRenderers.
        /// </summary>
        [SerializeField]
        int materialToChangeIndex;
        public void SetDefaultMaterial()
        {
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                // Renderer.materials returns a copy of the array, so the array is edited and
                // written back, and the colour is then set on the renderer's own material
                // instance.
                Material[] materials = meshRenderer.materials;
                materials[materialToChangeIndex] = defaultMaterial;
                meshRenderer.materials = materials;
                meshRenderer.materials[materialToChangeIndex].color = defaultColor;
            }
        }

        public void SetUnableToPutMaterial()
        {
            // Only the first renderer is checked, and it must exist. If its slot already holds the
            // translucent material, only the colour changes; otherwise every renderer first gets
            // the translucent material.
            if (meshRenderers[0].materials[materialToChangeIndex] == translucentMaterial)
            {
                foreach (MeshRenderer meshRenderer in meshRenderers)
                {
                    meshRenderer.materials[materialToChangeIndex].color = unableToPutColor;
                }
                return;
            }

            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                Material[] materials = meshRenderer.materials;
                materials[materialToChangeIndex] = translucentMaterial;
                meshRenderer.materials = materials;
                meshRenderer.materials[materialToChangeIndex].color = unableToPutColor;
            }
        }

        public void SetAbleToPutMaterial()
        {
            // Same steps as SetUnableToPutMaterial, but tinting with ableToPutColor.
            if (meshRenderers[0].materials[materialToChangeIndex] == translucentMaterial)
            {
                foreach (MeshRenderer meshRenderer in meshRenderers)
                {
                    meshRenderer.materials[materialToChangeIndex].color = ableToPutColor;
                }
                return;
            }

            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                Material[] materials = meshRenderer.materials;
                materials[materialToChangeIndex] = translucentMaterial;
                meshRenderer.materials = materials;
                meshRenderer.materials[materialToChangeIndex].color = ableToPutColor;
            }
        }

        public void SetPuttableUI(PuttableUI puttableUI)
        {
            _puttableUI = puttableUI;
        }

        public void SetPuttableData(PuttableData data)
        {
            _data = data;
        }

        public void Interact(GameObject interactor)
        {
            if (!_isInteractable)
            {
                return;
            }

            // Listeners hear OnRemoved before Destroy, and Destroy takes effect at the end of the
            // frame, so the UnblockPuttable call below still runs.
            OnRemoved?.Invoke();
            Destroy(gameObject);
            _puttableUI.UnblockPuttable();
        }
    }
}
