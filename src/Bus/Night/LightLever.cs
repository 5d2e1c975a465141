/*
 * Pull lever that switches a set of lights and the emission of each light's parent renderer
 * together, keeps the list of objects standing in its area, and reports its per-second energy
 * cost. Deactivate turns it off and makes it ignore interaction until Activate; TurnOn and TurnOff
 * themselves do not check that lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Bus.Night
{
    public class LightLever : MonoBehaviour, IInteractable
    {
        [SerializeField] private Light[] lights;
        [SerializeField] private float energyCostPerSecond;
        /// <summary>
        /// A separate trigger component fills and empties this list through ObjectsInArea; this
        /// class only exposes it.
        /// </summary>
        private List<GameObject> objectsInArea = new List<GameObject>();
        [SerializeField] private AudioSource pullSound;
        private bool _isTurnedOn;
        [SerializeField] private Animator animator;
        private bool _isInteractable = true;

        public float EnergyCostPerSecond => energyCostPerSecond;
        public List<GameObject> ObjectsInArea => objectsInArea;
        public bool IsTurnedOn => _isTurnedOn;
        public bool IsInteractable => _isInteractable;
        public int InteractCost => 0;
        public bool IsHold => false;
        public float HoldTime => 0;
        public event Action OnTurnedOn;

        public void Interact(GameObject interactor)
        {
            if (!_isInteractable)
            {
                return;
            }
            
            if (_isTurnedOn)
            {
                TurnOff();
            }
            else
            {
                TurnOn();
            }
        }

        public void TurnOn()
        {
            _isTurnedOn = true;
            animator.SetBool("TurnedOn", true);
                
            foreach (var light in lights)
            {
                light.enabled = true;
                // Emission is toggled on the renderer of the light's parent, so each light must
                // sit under an object that has a Renderer.
                light.transform.parent.GetComponent<Renderer>().material.EnableKeyword("_EMISSION");
            }
            
            pullSound.Play();
            // OnTurnedOn fires on every turn-on, whether it comes from a pull or from the
            // generator's restore.
            OnTurnedOn?.Invoke();
        }
        
        public void TurnOff()
        {
            _isTurnedOn = false;
            animator.SetBool("TurnedOn", false);
                
            foreach (var light in lights)
            {
                light.enabled = false;
                light.transform.parent.GetComponent<Renderer>().material.DisableKeyword("_EMISSION");
            }

            pullSound.Play();
        }

        public void Deactivate()
        {
            TurnOff();
            _isInteractable = false;
        }
        
        public void Activate()
        {
            _isInteractable = true;
        }
    }
}
