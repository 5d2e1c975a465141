/*
 * Drives a hub table that loads the endless mode scene, shows the last endless run, and locks or
 * unlocks the start button based on grades earned on routes. TryPopulateLastRun fills stops, time
 * and grade sprite from EndlessData. TryUnlock gathers up to three routes graded E or better from
 * day and night notes, shows each one's sprite and grade, and enables the button only when three
 * are found. TryUnlock reads whether the last-run canvas is active, so calling TryPopulateLastRun
 * first decides whether the locked section is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataPersistance.SerializableTypes;
using Routes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Hub
{
    public class EndlessTable : InteractableHubObject
    {
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private AsyncLoader asyncLoader;
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;
        /// <summary>
        /// Scene index passed to asyncLoader.LoadScene by StartEndless.
        /// </summary>
        [SerializeField] private int endlessId;
        [SerializeField] private Button3D startButton;
        [SerializeField] private Collider buttonCollider;
        [SerializeField] private GameObject lastRunCanvas;
        [SerializeField] private TMP_Text stopsAmountTMP;
        [SerializeField] private TMP_Text timeSpentTMP;
        [SerializeField] private Image noteImage;
        [SerializeField] private Sprite fNoteSprite;
        [SerializeField] private Sprite eNoteSprite;
        [SerializeField] private Sprite dNoteSprite;
        [SerializeField] private Sprite cNoteSprite;
        [SerializeField] private Sprite bNoteSprite;
        [SerializeField] private Sprite aNoteSprite;
        [SerializeField] private Sprite sNoteSprite;
        [SerializeField] private GameObject lockedSection;
        [SerializeField] private Image lockedLock1Image;
        [SerializeField] private Image note1IMage;
        [SerializeField] private GameObject lockedNightShiftTMP1;
        [SerializeField] private Image lockedLock2Image;
        [SerializeField] private Image note2Image;
        [SerializeField] private GameObject lockedNightShiftTMP2;
        [SerializeField] private Image lockedLock3Image;
        [SerializeField] private Image note3Image;
        [SerializeField] private GameObject lockedNightShiftTMP3;
        [SerializeField] private GameObject demoLockedSection;

        private void Start()
        {
        }

        public override void Interact(GameObject interactor)
        {
            _interactor = interactor;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public override void ActivateInteraction(GameObject interactor)
        {
            interactVirtualCamera.Priority = 1;
            _interactor = interactor;
            _inInteraction = true;
            // The start button's collider is enabled only while the table is in interaction.
            buttonCollider.enabled = true;
            interactSound.Play();
        }

        public override void DeactivateInteraction()
        {
            interactVirtualCamera.Priority = 0;
            _inInteraction = false;
            _interactor = null;
            buttonCollider.enabled = false;
            stopInteractSound.Play();
        }

        public void StartEndless()
        {
            asyncLoader.LoadScene(endlessId);
        }

        public void TryPopulateLastRun(DataPersistance.EndlessData data)
        {
            // A Note of the zero character is treated as no recorded run, and the panel is hidden.
            if (data.Note == 0)
            {
                lastRunCanvas.SetActive(false);
                return;
            }
            
            lastRunCanvas.SetActive(true);
            lockedSection.SetActive(false);
            stopsAmountTMP.text = data.StopsAmount.ToString();
            // Seconds are cut to whole numbers. Example: 3725.8 gives 1:02:05. Hours are shown
            // without days.
            var time = TimeSpan.FromSeconds((int)data.TimeSpent);
            timeSpentTMP.text = $"{time.Hours:D1}:{time.Minutes:D2}:{time.Seconds:D2}";
            // A letter outside F to S gives a null sprite.
            noteImage.sprite = data.Note switch
            {
                'F' => fNoteSprite,
                'E' => eNoteSprite,
                'D' => dNoteSprite,
                'C' => cNoteSprite,
                'B' => bNoteSprite,
                'A' => aNoteSprite,
                'S' => sNoteSprite,
                _ => null
            };
        }

        public void TryUnlock(SerializableDictionary<int, char> routesNotes,
            SerializableDictionary<int, char> nightRoutesNotes)
        {
            // Keyed by scene id in a SortedDictionary, so routes are visited in ascending id; a
            // night note overwrites a day note with the same key.
            var allRoutesNotes = new SortedDictionary<int, char>();
            foreach (var route in routesNotes)
            {
                allRoutesNotes[route.Key] = route.Value;
            }
            foreach (var route in nightRoutesNotes)
            {
                allRoutesNotes[route.Key] = route.Value;
            }

            int amount = 0;
            
            foreach (var route in allRoutesNotes)
            {
                // Only grades E, D, C, B, A or S count toward unlocking; F and any other letter
                // are skipped.
                if (route.Value == 'E' ||
                    route.Value == 'D' ||
                    route.Value == 'C' ||
                    route.Value == 'B' ||
                    route.Value == 'A' ||
                    route.Value == 'S')
                {
                    // The route is matched by either its day or night scene id to fetch its
                    // sprite.
                    var routeSprite = hubManagerSocket.Instance.Routes.ToList()
                        .Find(r => ((r.SceneId == route.Key) || (r.NightSceneId == route.Key))).RouteSprite;
                        
                    var noteSprite = route.Value switch
                    {
                        'E' => eNoteSprite,
                        'D' => dNoteSprite,
                        'C' => cNoteSprite,
                        'B' => bNoteSprite,
                        'A' => aNoteSprite,
                        'S' => sNoteSprite,
                        _ => eNoteSprite
                    };

                    // amount picks which of the three display slots this route fills, in ascending
                    // scene id order.
                    switch (amount)
                    {
                        // first route
                        case 0:
                            lockedLock1Image.sprite = routeSprite;
                            // The night shift label is shown when the route's key appears in the
                            // night notes.
                            if (nightRoutesNotes.Keys.Contains(route.Key))
                            {
                                lockedNightShiftTMP1.SetActive(true);
                            }
                            note1IMage.sprite = noteSprite;
                            break;
                        // second route
                        case 1:
                            lockedLock2Image.sprite = routeSprite;
                            if (nightRoutesNotes.Keys.Contains(route.Key))
                            {
                                lockedNightShiftTMP2.SetActive(true);
                            }
                            note2Image.sprite = noteSprite;
                            break;
                        // third route
                        case 2:
                            lockedLock3Image.sprite = routeSprite;
                            if (nightRoutesNotes.Keys.Contains(route.Key))
                            {
                                lockedNightShiftTMP3.SetActive(true);
                            }
                            note3Image.sprite = noteSprite;
                            break;
                    }
                    
                    amount++;
                    
                    // Stops after the third qualifying route, so only the three lowest ids are
                    // shown.
                    if (amount == 3)
                    {
                        break;
                    }
                }
            }
            
            // Three qualifying routes unlock the mode. The locked section, which here lists the
            // three routes, is shown only when no last run is displayed.
            if (amount == 3)
            {
                if (!lastRunCanvas.activeSelf)
                {
                    lockedSection.SetActive(true);
                }
                SteamManager.Instance.UnlockAchievement("ACH_UNLOCK_ENDLESS_MODE");
                startButton.enabled = true;
                buttonCollider.enabled = true;
            }
            else
            {
                // With fewer than three, the locked section replaces the last run and the start
                // button and its collider are disabled.
                lockedSection.SetActive(true);
                lastRunCanvas.SetActive(false);
                startButton.enabled = false;
                buttonCollider.enabled = false;
            }
        }
    }
}
