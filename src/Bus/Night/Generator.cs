/*
 * Night-time power supply that drains energy once per second by the summed cost of every light
 * lever that is on. It shows the remaining charge as a row of icons coloured by quarter and plays
 * a warning below a quarter of capacity. When energy reaches zero it remembers which levers were
 * on, turns them all off and locks them; interacting refills it to full, unlocks the levers and
 * turns the remembered ones back on. It also reports whether an object stands in a lit lever's
 * area, and can hide or disable its night-time objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Bus.Night
{
    public class Generator : MonoBehaviour, IInteractable
    {
        [SerializeField] private Animator animator;
        [SerializeField] private int interactCost;
        [SerializeField] private float maxEnergy;
        /// <summary>
        /// Levers that were on at the last outage; filled only when energy hits zero and read on
        /// the next Interact.
        /// </summary>
        private List<LightLever> lightLeversToTurnOnAfterInteract = new List<LightLever>();
        private float _currentEnergy;
        [SerializeField] private LightLever[] lightLevers;
        [SerializeField] private Renderer[] energyIcons;
        [SerializeField] private Material greenMaterial;
        [SerializeField] private Material yellowMaterial;
        [SerializeField] private Material orangeMaterial;
        [SerializeField] private Material redMaterial;
        private float _deductEnergyTimer;
        private float _energyPerIcon;
        [SerializeField] private AudioSource turnOnSound;
        [SerializeField] private AudioSource lightOnSound;
        [SerializeField] private AudioSource outageSound;
        [SerializeField] private AudioSource lowEnergySound;

        public bool IsInteractable => true;
        public int InteractCost => interactCost;
        public bool IsHold => false;
        public float HoldTime => 0;

        private void Start()
        {
            _currentEnergy = maxEnergy;
            // Absolute Time.time deadline; at 1, the first deduction happens once more than a
            // second of game time has passed.
            _deductEnergyTimer = 1;
            // Energy each icon stands for, e.g. 100 energy over 4 icons gives 25.
            _energyPerIcon = maxEnergy / energyIcons.Length;
            animator.SetBool("TurnedOn", true);
        }

        public void Interact(GameObject interactor)
        {
            animator.SetBool("TurnedOn", true);

            // The extra turn-on sound plays only when restarting from a full outage.
            if (_currentEnergy <= 0)
            {
                turnOnSound.Play();
            }

            lightOnSound.Play();
            _deductEnergyTimer = Time.time + 1;
            UpdateEnergyValue(maxEnergy);
            
            foreach (var lever in lightLevers)
            {
                lever.Activate();
                // Only levers recorded at the last outage are switched back on; the others are
                // unlocked but left off.
                if (lightLeversToTurnOnAfterInteract.Contains(lever))
                {
                    lever.TurnOn();
                }
            }

            lowEnergySound.Stop();
            animator.SetBool("LowEnergy", false);
        }
        
        private void Update()
        {
            // Drain stops at zero until Interact refills, so an outage is not processed again
            // every frame.
            if (_currentEnergy <= 0) return;

            if (Time.time > _deductEnergyTimer)
            {
                DeductEnergy();
                _deductEnergyTimer = Time.time + 1;
            }
        }

        private void DeductEnergy()
        {
            var energyCost = 0f;

            foreach (var lightSwitch in lightLevers)
            {
                if (lightSwitch.IsTurnedOn)
                {
                    energyCost += lightSwitch.EnergyCostPerSecond;
                }
            }
            
            UpdateEnergyValue(_currentEnergy - energyCost);
        }

        private void UpdateEnergyValue(float value)
        {
            _currentEnergy = Mathf.Clamp(value, 0, maxEnergy);
            UpdateEnergyIcons();
            
            // Checking isPlaying keeps the warning from restarting on every one-second update
            // while energy stays low.
            if (!lowEnergySound.isPlaying && _currentEnergy < maxEnergy * 0.25f)
            {
                lowEnergySound.Play();
                animator.SetBool("LowEnergy", true);
            }
            
            // Clearing first means the list holds only the levers lit at this outage.
            if (_currentEnergy <= 0)
            {
                lightLeversToTurnOnAfterInteract.Clear();
                foreach (var lightSwitch in lightLevers)
                {
                    if (lightSwitch.IsTurnedOn)
                    {
                        lightLeversToTurnOnAfterInteract.Add(lightSwitch);
                    }
                    lightSwitch.Deactivate();
                    outageSound.Play();
                    lowEnergySound.Stop();
                    animator.SetBool("LowEnergy", false);
                }

                animator.SetBool("TurnedOn", false);
            }
        }

        private void UpdateEnergyIcons()
        {
            for (var i = 0; i < energyIcons.Length; i++)
            {
                // Icon i shows while energy exceeds i shares: with 25 per icon and 60 energy,
                // icons 0, 1 and 2 (thresholds 0, 25, 50) show and icon 3 (75) hides; at 0 energy
                // all hide.
                if (_currentEnergy > _energyPerIcon * i)
                {
                    energyIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    energyIcons[i].gameObject.SetActive(false);
                }
            }

            // Thresholds are checked from the lowest up, so 60 of 100 fails 25 and 50 but passes
            // 75 and turns yellow; exactly 50 is orange.
            if (_currentEnergy <= maxEnergy * 0.25f)
            {
                UpdateEnergyIconsMaterial(redMaterial);
                return;
            }
            if (_currentEnergy <= maxEnergy * 0.5f)
            {
                UpdateEnergyIconsMaterial(orangeMaterial);
                return;
            }
            if (_currentEnergy <= maxEnergy * 0.75f)
            {
                UpdateEnergyIconsMaterial(yellowMaterial);
                return;
            }
            UpdateEnergyIconsMaterial(greenMaterial);
        }
        
        private void UpdateEnergyIconsMaterial(Material material)
        {
            foreach (var icon in energyIcons)
            {
                icon.material = material;
            }
        }

        public bool IsObjectLit(GameObject obj)
        {
            foreach (var lightSwitch in lightLevers)
            {
                // Only the first lever whose area contains the object counts, and that lever's on
                // state decides the answer.
                if (lightSwitch.ObjectsInArea.Contains(obj))
                {
                    return lightSwitch.IsTurnedOn;
                }
            }

            return false;
        }

        public void HideNightBusAttributes()
        {
            foreach (var lightLever in lightLevers)
            {
                lightLever.gameObject.SetActive(false);
            }

            gameObject.SetActive(false);
        }
        
        public void TurnOffNightBusAttributesColliders()
        {
            foreach (var lightLever in lightLevers)
            {
                lightLever.GetComponent<Collider>().enabled = false;
            }

            GetComponent<Collider>().enabled = false;
        }
    }
}
