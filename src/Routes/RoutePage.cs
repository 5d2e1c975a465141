/*
 * Drives one page of the routes book. It shows a route's name, description, features, passengers
 * and items, controls the locked or unlocked state of its regular and night start buttons, and
 * loads the chosen scene on click. A page is set up either by Initialize for a real route or by
 * InitializeTemplate for a grayed-out placeholder. PopulateNotes, UnlockRoutesTemp and
 * LockNightRouteBecauseDemo then adjust the lock panels and buttons; the demo flag stops the first
 * two from reopening the night route. Fold animations run through animator triggers, and
 * UnsetAnimationIsPlaying forwards to the owning RoutesBook.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;

namespace Routes
{
    public class RoutePage : MonoBehaviour
    {
        [SerializeField] private Localization.LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private Animator animator;
        
        /// <summary>
        /// Assigned at the end of both initializers and used by StartScene to load the chosen
        /// scene.
        /// </summary>
        private AsyncLoader _asyncLoader;

        private bool _isTemplate;
        
        /// <summary>
        /// Set only by LockNightRouteBecauseDemo and never cleared. PopulateNotes and
        /// UnlockRoutesTemp check it before enabling the night route.
        /// </summary>
        private bool _nightShiftLockedBecauseDemo;

        private RoutesBook _routesBook;
        
        private Route _route;
        /// <summary>
        /// Copied from the route in Initialize; a template page never sets them.
        /// </summary>
        private int _routeSceneId;
        private int _nightRouteSceneId;

        public bool IsTemplate => _isTemplate;

        /// <summary>
        /// Write-only. It must be assigned before UnsetAnimationIsPlaying runs.
        /// </summary>
        public RoutesBook RoutesBook { set { _routesBook = value; } }
        public Route Route => _route;

        [Header("Regular Route")]
        
        [SerializeField] private LocalizeStringEvent routeNameLocalizeEvent;
        [SerializeField] private Image routeImage;
        [SerializeField] private Image routeNamePanelImage;

        [SerializeField] private LocalizeStringEvent routeDescriptionLocalizeEvent;

        [SerializeField] private LocalizeStringEvent routeFeaturesLocalizeEvent;

        [SerializeField] private GameObject routeLockedPanel;
        [SerializeField] private Image previousRouteImage;

        [SerializeField] private GameObject routeNotePanel;
        [SerializeField] private Image routeNoteImage;

        [SerializeField] private Image[] passengersImages;

        [SerializeField] private Image[] additionalItemsImages;
        
        [Header("Night Route")]

        [SerializeField] private TMP_Text nightShiftTMP;
        [SerializeField] private Image borderImage;

        [SerializeField] private Image nightRouteUnlockNoteImage;
        [SerializeField] private GameObject nightRouteLockedPanel;
        
        [SerializeField] private GameObject nightRouteLockedNote;
        [SerializeField] private GameObject nightRouteLockedDemo;
        
        [SerializeField] private LocalizeStringEvent nightRouteFeaturesLocalizeEvent;

        [SerializeField] private GameObject nightRouteNotePanel;
        [SerializeField] private Image nightRouteNoteImage;

        [SerializeField] private Button3D startRouteButton;

        [SerializeField] private GameObject startRouteTMPObject;

        [SerializeField] private Button3D startNightRouteButton;

        [SerializeField] private GameObject startNightRouteTMPObject;
        
        [SerializeField] private Sprite fNoteSprite;
        [SerializeField] private Sprite eNoteSprite;
        [SerializeField] private Sprite dNoteSprite;
        [SerializeField] private Sprite cNoteSprite;
        [SerializeField] private Sprite bNoteSprite;
        [SerializeField] private Sprite aNoteSprite;
        [SerializeField] private Sprite sNoteSprite;

        [SerializeField] private GameObject[] demoLockedSections;
        
        [Header("Template Route")]
        
        [SerializeField] private string templateRouteNameTag;
        [SerializeField] private string templateRouteDescriptionTag;
        [SerializeField] private string templateRouteFeaturesTag;
        [SerializeField] private string templateNightRouteFeaturesTag;

        [SerializeField] private Sprite templateRouteSprite;

        [SerializeField] private Sprite templatePassengerImage;
        [SerializeField] private Sprite templateAdditionalItemImage;
        
        [SerializeField] private Material grayscaleMaterial;

        public event Action OnSceneStartLoad;

        private void Start()
        {
            // Both buttons lead to StartScene. The setup methods lock or unlock the buttons
            // through their enabled flag, not by removing these listeners.
            startRouteButton.OnButtonClicked.AddListener(() =>
            {
                StartScene();
            });
            
            startNightRouteButton.OnButtonClicked.AddListener(() =>
            {
                StartScene(true);
            });
        }
        
        /// <summary>
        /// Fills the page from a real route. prevRoute is read only when the route is not of type
        /// Suburbs, where it supplies the image on the locked panel; a Suburbs route is unlocked at
        /// once. The night route is opened here only if route.NightRouteUnlocked is true. Otherwise
        /// it stays locked until PopulateNotes or UnlockRoutesTemp opens it.
        /// </summary>
        public void Initialize(Route route, Route prevRoute, AsyncLoader asyncLoader)
        {
            _route = route;

            _routeSceneId = route.SceneId;
            _nightRouteSceneId = route.NightSceneId;

            routeNameLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetRoutesString(route.RouteNameTag);
            routeImage.sprite = route.RouteSprite;

            routeDescriptionLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetRoutesString(route.RouteDescriptionTag);

            routeFeaturesLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetRoutesString(route.RouteFeaturesTag);

            // The route's arrays are indexed by the UI array lengths. The route must therefore
            // supply at least as many passenger and item sprites as there are image slots.
            for (int i = 0; i < passengersImages.Length; ++i)
            {
                passengersImages[i].sprite = route.PassengersImages[i];
            }

            for (int i = 0; i < additionalItemsImages.Length; ++i)
            {
                additionalItemsImages[i].sprite = route.AdditionalItemsImages[i];
            }
            
            nightRouteFeaturesLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetRoutesString(route.NightRouteFeaturesTag);

            if (route.RouteType == Passengers.RouteType.Suburbs)
            {
                routeLockedPanel.SetActive(false);
                startRouteButton.enabled = true;
            }
            else
            {
                previousRouteImage.sprite = prevRoute.RouteSprite;
            }
            
            // Maps the grade letter needed to unlock the night route to its sprite. Any other
            // character gives a null sprite.
            nightRouteUnlockNoteImage.sprite = route.NoteToUnlockNightRoute switch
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

            if (route.NightRouteUnlocked)
            {
                startNightRouteButton.enabled = true;
                nightRouteLockedPanel.SetActive(false);
                startNightRouteTMPObject.SetActive(true);
            }

            _asyncLoader = asyncLoader;
        }

        /// <summary>
        /// Sets up a placeholder page: both start buttons are disabled, lock panels hidden,
        /// demo-locked sections shown, and template texts, sprites and grayscale materials applied.
        /// The feature texts are hidden. _route is never assigned here, so Route stays null unless
        /// Initialize ran earlier.
        /// </summary>
        public void InitializeTemplate(AsyncLoader asyncLoader)
        {
            _isTemplate = true;
            
            startRouteButton.enabled = false;
            startNightRouteButton.enabled = false;
            
            nightRouteLockedPanel.SetActive(false);
            
            routeLockedPanel.SetActive(false);

            foreach (var section in demoLockedSections)
            {
                section.SetActive(true);
            }
            
            routeNameLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetRoutesString(templateRouteNameTag);
            routeImage.sprite = templateRouteSprite;

            routeDescriptionLocalizeEvent.StringReference =
                localizationManagerSocket.Instance.GetRoutesString(templateRouteDescriptionTag);
            
            for (int i = 0; i < passengersImages.Length; ++i)
            {
                passengersImages[i].sprite = templatePassengerImage;
            }

            for (int i = 0; i < additionalItemsImages.Length; ++i)
            {
                additionalItemsImages[i].sprite = templateAdditionalItemImage;
            }

            routeFeaturesLocalizeEvent.gameObject.SetActive(false);
            nightRouteFeaturesLocalizeEvent.gameObject.SetActive(false);

            routeImage.material = grayscaleMaterial;
            routeNamePanelImage.material = grayscaleMaterial;
            borderImage.material = grayscaleMaterial;
            nightShiftTMP.color = Color.gray;
            
            _asyncLoader = asyncLoader;
        }
        
        /// <summary>
        /// Forces the night route locked, showing its lock panel with the note hidden. Initialize
        /// does not read the flag, so an Initialize call made afterwards with NightRouteUnlocked
        /// set would enable the night button again.
        /// </summary>
        public void LockNightRouteBecauseDemo()
        {
            _nightShiftLockedBecauseDemo = true;
            
            startNightRouteButton.enabled = false;
            nightRouteLockedNote.SetActive(false);
            nightRouteLockedPanel.SetActive(true);
            startNightRouteTMPObject.SetActive(false);
        }

        public void FoldToRight()
        {
            animator.SetTrigger("FoldToRight");
        }
        
        public void FoldToLeft()
        {
            animator.SetTrigger("FoldToLeft");
        }
        
        public void Unfold()
        {
            animator.SetTrigger("Unfold");
        }
        
        public void UnsetAnimationIsPlaying()
        {
            _routesBook.UnsetAnimationIsPlaying();
        }

        /// <summary>
        /// Loads either the night or the regular scene id, then raises OnSceneStartLoad once the
        /// LoadScene call has returned.
        /// </summary>
        private void StartScene(bool isNight = false)
        {
            if (!isNight)
            {
                _asyncLoader.LoadScene(_routeSceneId);
            }
            else
            {
                _asyncLoader.LoadScene(_nightRouteSceneId);
            }
            
            OnSceneStartLoad?.Invoke();
        }

        /// <summary>
        /// Always unlocks the regular route. The early return leaves the night route exactly as it
        /// was when the demo lock is set.
        /// </summary>
        public void UnlockRoutesTemp()
        {
            startRouteButton.enabled = true;
            
            routeLockedPanel.SetActive(false);
            startRouteTMPObject.SetActive(true);

            if (_nightShiftLockedBecauseDemo) return;
            
            startNightRouteButton.enabled = true;
            nightRouteLockedPanel.SetActive(false);
            startNightRouteTMPObject.SetActive(true);
        }

        /// <summary>
        /// A space character means no grade for that slot. The route's own grade shows its note and
        /// may unlock the night route. The night grade only shows its note. The previous route's
        /// grade unlocks this route.
        /// </summary>
        public void PopulateNotes(char routeNote, char nightRouteNote, char prevRouteNote)
        {
            if (routeNote != ' ')
            {
                routeNotePanel.SetActive(true);
                routeNoteImage.sprite = routeNote switch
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

                // Builds the passing grades: the unlock letter plus every letter after it in
                // notesOrder. Example: unlock letter 'C' has index 3, so Substring(4) is "BAS" and
                // the set is C, B, A, S. A route grade of A then unlocks the night route, while D
                // does not. If the unlock letter is not in notesOrder, only an exact match passes.
                var sections = new List<char> { _route.NoteToUnlockNightRoute };
                const string notesOrder = "FEDCBAS";
                var unlockNoteIndex = notesOrder.IndexOf(_route.NoteToUnlockNightRoute);
                if (unlockNoteIndex >= 0)
                {
                    sections.AddRange(notesOrder.Substring(unlockNoteIndex + 1));
                }

                if (sections.Contains(routeNote) && !_nightShiftLockedBecauseDemo)
                {
                    startNightRouteButton.enabled = true;
                    nightRouteLockedPanel.SetActive(false);
                    startNightRouteTMPObject.SetActive(true);
                }
            }

            if (nightRouteNote != ' ')
            {
                nightRouteNotePanel.SetActive(true);
                nightRouteNoteImage.sprite = nightRouteNote switch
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

            // Any value other than 'F' or a space unlocks the route, including characters outside
            // the grade letters. An F or no grade on the previous route leaves it locked.
            if (prevRouteNote != 'F' && prevRouteNote != ' ')
            {
                routeLockedPanel.SetActive(false);
                startRouteButton.enabled = true;
                startRouteTMPObject.SetActive(true);
                
                // Hides the previous-route image once the route is unlocked this way.
                previousRouteImage.gameObject.SetActive(false);
            }
        }
    }
}
