/*
 * Lets the player place decorations and upgrades in the hub. On start it builds the day and night
 * selection panels from each route's puttable lists and marks every known id as locked. While a
 * ghost item is held, it follows the camera each frame, snaps to surfaces found by raycast, and is
 * tinted by whether all its sample points rest on a puttable surface. A main-interaction press
 * commits the ghost as a child of the bus object, records its transform by data id, and wires
 * removal callbacks that undo the counters and lists. Save and load round-trip unlock flags plus
 * local positions and rotations keyed by id; outside the hub, loading spawns each item's in-game
 * prefab instead.
 */
using Utils;
using Player;
using System;
using Routes;
using System.Linq;
using TMPro;
using Menus;
using UnityEngine;
using Localization;
using UnityEngine.UI;
using UnityEngine.Splines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;

namespace Hub.Puttables
{
    /// <summary>
    /// Registers itself in puttablesManagerSocket on Awake, and other objects reach it through that
    /// socket. Input handling, ghost movement and achievement checks only run when isHub is set.
    /// </summary>
    public class PuttablesManager : MonoBehaviour, IPuttablesManager, DataPersistance.IDataPersistance
    {
        [SerializeField] private PuttablesManagerSocket puttablesManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private StateControl.StateController stateController;
        [SerializeField] private InteractableRaycast interactableRaycast;
        [SerializeField] private AudioSource tooManyUpgradesSound;
        
        /// <summary>
        /// Gates input subscriptions, Update, placement, cancelling and what LoadData spawns. With
        /// it false, only data collection, UI building and unlock saving take effect.
        /// </summary>
        [SerializeField] private bool isHub;
        /// <summary>
        /// When set, LoadData returns at once, so saved unlocks and placements are ignored in this
        /// scene.
        /// </summary>
        [SerializeField] private bool isTutorial;
        /// <summary>
        /// Parent of every placed item. Saved positions and rotations are local to this object, so
        /// they follow it wherever it is.
        /// </summary>
        [SerializeField] private GameObject busObject;
        [SerializeField] private Route[] routes;

        [SerializeField] private InputActionReference activateDecoratingStateAction;
        [SerializeField] private InputActionReference cancelPuttinAction;
        [SerializeField] private InputActionReference rotatePuttableAction;

        // Puttables choosing
        [SerializeField] private GameObject choosePuttablePanel;
        [SerializeField] private RectTransform choosePuttableContentRectTransform;
        [SerializeField] private float routesRectTransformSpecialBuildHeight;
        [SerializeField] private TabGroup puttablesTabGroup;

        // Puttables preview
        [SerializeField] private GameObject choosePuttablePreviewPanel;
        [SerializeField] private Transform choosePuttableRegularRoutes;
        [SerializeField] private Transform choosePuttableNightRoutes;
        [SerializeField] private Image choosePuttablePreviewImageLabelBackground;
        [SerializeField] private Sprite decorationLabelBackground;
        [SerializeField] private Sprite upgradeLabelBackground;
        [SerializeField] private Image choosePuttablePreviewImage;
        [SerializeField] private Image choosePuttableNoteImage;
        [SerializeField] private Image choosePuttablePreviewTypeImage;
        [SerializeField] private GameObject choosePuttablePreviewEquippedLabel;
        [SerializeField] private LocalizeStringEvent choosePuttablePreviewNameLocalizeEvent;
        [SerializeField] private LocalizeStringEvent choosePuttablePreviewDescriptionLocalizeEvent;
        [SerializeField] private LocalizeStringEvent choosePuttablePreviewTypeLocalizeEvent;

        [SerializeField] private Transform routePuttablesLocation;
        [SerializeField] private RoutePuttablesUI routePuttablesUIPrefab;
        [SerializeField] private Sprite decorationIcon;
        [SerializeField] private Sprite upgradeIcon;
        [SerializeField] private string decorationTag;
        [SerializeField] private string upgradeTag;

        /// <summary>
        /// Every distinct PuttableData from all routes' day and night lists, filled in Start.
        /// Lookups by Id often use First, which throws if no entry has that id.
        /// </summary>
        private List<PuttableData> _puttableDatas = new List<PuttableData>();
        /// <summary>
        /// Placed data and their items, added together on placement or load and removed together by
        /// the OnRemoved handlers or RemovePuttable.
        /// </summary>
        private List<PuttableData> _activePuttableDatas = new List<PuttableData>();
        private List<PuttableItem> _activePuttableItems = new List<PuttableItem>();
        /// <summary>
        /// Unlock flags by id. Start seeds every route id with false, so UnlockPuttable silently
        /// ignores ids that no route lists.
        /// </summary>
        private Dictionary<string, bool> _unlockedPuttables = new Dictionary<string, bool>();
        /// <summary>
        /// All selection buttons from both the regular and night route panels. It stays empty when
        /// choosePuttablePanel is null.
        /// </summary>
        private List<PuttableUI> _puttableUIs = new List<PuttableUI>();

        /// <summary>
        /// Placed items by data id, holding at most one item per id. It is the source of saved
        /// transforms and of the achievement set checks.
        /// </summary>
        private Dictionary<string, Transform> _putPuttablesTransforms = new Dictionary<string, Transform>();

        private Camera _mainCam;
        /// <summary>
        /// The item currently following the camera, or null when nothing is being placed.
        /// </summary>
        private PuttableItem _puttableGhostInstance;
        private PuttableUI _activePuttableUI;
        /// <summary>
        /// Result of the last Update surface raycast, read when the player tries to place the
        /// ghost.
        /// </summary>
        private bool _isAgainstSurface;
        /// <summary>
        /// Euler offset accumulated from the rotate input. It is reset to zero whenever the ghost
        /// is placed, replaced or cancelled.
        /// </summary>
        private Vector3 _puttableRotationOffset;

        [SerializeField] private float rotateSpeed;
        [SerializeField] private InputActionReference interactionMainControl;

        /// <summary>
        /// Maximum number of upgrades placed at once. SpawnPuttableGhost refuses a new upgrade
        /// ghost when _upgradesAmount has reached it.
        /// </summary>
        [SerializeField] private int upgradesLimit;
        private int _upgradesAmount;
        [SerializeField] private Image upgradesAmountImagePanel;
        [SerializeField] private TMP_Text upgradesAmountTMP;
        [SerializeField] private TMP_Text upgradesAmountTMPPanel;

        /// <summary>
        /// Count of placed non-upgrade items. It is only read together with _upgradesAmount for the
        /// 30-item achievement.
        /// </summary>
        private int _decorationsAmount;

        /// <summary>
        /// Slots fill from the front; removing one shifts the later filled slots one step left, so
        /// the filled slots stay contiguous.
        /// </summary>
        [SerializeField] private List<ActivePuttableUpgradeUI> activePuttablesUpgradesUIs;
        
        /// <summary>
        /// Item groups checked in Update; placing every item of a group unlocks its achievement.
        /// </summary>
        [SerializeField] private PuttableData[] sovietItemsDatas;
        [SerializeField] private PuttableData[] otherGamesItemsDatas;
        [SerializeField] private PuttableData[] momPaintingsItemsDatas;

        public event Action OnPuttableGhostSpawned;
        public event Action OnPuttableGhostDestroyed;
        public event Action OnPuttableGhostPut;
        public event Action OnUnableToPutPuttable;
        public event Action OnPuttableRemoved;

        /// <summary>
        /// Note sprites picked in the hover preview by the letter key under which a route lists the
        /// item.
        /// </summary>
        [SerializeField] private Sprite eNoteSprite;
        [SerializeField] private Sprite dNoteSprite;
        [SerializeField] private Sprite cNoteSprite;
        [SerializeField] private Sprite bNoteSprite;
        [SerializeField] private Sprite aNoteSprite;
        [SerializeField] private Sprite sNoteSprite;

        private void Awake()
        {
            // Set in Awake so the socket is filled before other objects' Start methods use it.
            puttablesManagerSocket.Instance = this;
            
            _upgradesAmount = 0;
            _decorationsAmount = 0;
            // Shows "0/limit" before anything is loaded or placed.
            UpdateUpgradeAmountTMP();
        }

        private void Start()
        {
            // Two passes over routes: the first builds day entries under
            // choosePuttableRegularRoutes, the second builds night entries under
            // choosePuttableNightRoutes. Each created button is hooked to the hover preview.
            int i = 0;

            foreach (Route route in routes)
            {
                // Without choosePuttablePanel no UI is built, but the data below is still
                // gathered, so non-hub scenes can resolve saved ids.
                if (choosePuttablePanel != null)
                {
                    RoutePuttablesUI routePuttablesUIInstance = Instantiate(routePuttablesUIPrefab, routePuttablesLocation.position, Quaternion.identity, choosePuttableRegularRoutes);
                    routePuttablesUIInstance.SetRouteData(route);
                    i++;

                    foreach (PuttableUI puttableUI in routePuttablesUIInstance.PuttableUIs)
                    {
                        _puttableUIs.Add(puttableUI);
                        puttableUI.OnPointerEnterAction += HandlePuttableUIPointerEnter;
                        puttableUI.OnPointerExitAction += HandlePuttableUIPointerExit;
                    }
                }
                
                foreach (PuttableData puttableData in route.PuttableDatas)
                {
                    if (!_puttableDatas.Contains(puttableData))
                    {
                        _puttableDatas.Add(puttableData);
                    }
                    // The indexer is used instead of Add, so data shared by several routes or
                    // lists does not throw; each pass leaves the id locked.
                    _unlockedPuttables[puttableData.Id] = false;
                }
            }

            i = 0;

            foreach (Route route in routes)
            {
                if (choosePuttablePanel != null)
                {
                    RoutePuttablesUI routePuttablesUIInstance = Instantiate(routePuttablesUIPrefab, routePuttablesLocation.position, Quaternion.identity, choosePuttableNightRoutes);
                    routePuttablesUIInstance.SetNightRouteData(route);
                    i++;

                    foreach (PuttableUI puttableUI in routePuttablesUIInstance.PuttableUIs)
                    {
                        _puttableUIs.Add(puttableUI);
                        puttableUI.OnPointerEnterAction += HandlePuttableUIPointerEnter;
                        puttableUI.OnPointerExitAction += HandlePuttableUIPointerExit;
                    }
                }
                
                foreach (PuttableData puttableData in route.NightPuttableDatas)
                {
                    if (!_puttableDatas.Contains(puttableData))
                    {
                        _puttableDatas.Add(puttableData);
                    }
                    _unlockedPuttables[puttableData.Id] = false;
                }
            }

            // Non-hub scenes stop here and get no camera, input handlers or ghost events.
            if (!isHub)
            {
                return;
            }

            _mainCam = Camera.main;

            activateDecoratingStateAction.action.performed += ActivateDecoratingStateAction;
            cancelPuttinAction.action.performed += CancelPuttingAction;
            interactionMainControl.action.performed += HandleMainInteraction;

            // The interactable raycast is switched off while a ghost exists and back on once it is
            // destroyed or placed.
            OnPuttableGhostSpawned += () => interactableRaycast.enabled = false;
            OnPuttableGhostDestroyed += () => interactableRaycast.enabled = true;
            OnPuttableGhostPut += () => interactableRaycast.enabled = true;
        }

        private void Update()
        {
            if (!isHub)
            {
                return;
            }

            // While a hub object state is active or the pointer is over UI, the whole frame is
            // skipped, including ghost movement and the achievement checks.
            if (hubManagerSocket.Instance.IsHubObjectStateActive())
            {
                return;
            }
            
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }
            
            if(_puttableGhostInstance != null)
            {
                // Default pose: GhostDistance in front of the camera, facing the camera, with the
                // player's rotation offset applied on top.
                _puttableGhostInstance.transform.position = _mainCam.transform.position + _mainCam.transform.forward * _puttableGhostInstance.GhostDistance;
                _puttableGhostInstance.transform.LookAt(_mainCam.transform.position);
                _puttableGhostInstance.transform.localRotation *= Quaternion.Euler(_puttableRotationOffset);

                // When the view ray first reaches a puttable surface, the pose is replaced by a
                // snapped one. Floor items that ignore corners sit 0.17 off the surface; all
                // others sit 0.1 off it.
                if (IsAgainstSurface(out RaycastHit hit))
                {
                    // Set position
                    _puttableGhostInstance.transform.position = hit.point + hit.normal * (_puttableGhostInstance.IsOnFloor && _puttableGhostInstance.IgnoreCornersWhenPutting ? 0.17f : 0.1f);

                    // Set rotation
                    if (!_puttableGhostInstance.IsOnFloor)
                    {
                        // Wall items point their forward axis along the surface normal.
                        _puttableGhostInstance.transform.rotation = Quaternion.FromToRotation(Vector3.forward, hit.normal);
                    }
                    else
                    {
                        // Floor items point their up axis along the surface normal.
                        _puttableGhostInstance.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
                    }
                    // Vector3 inequality is approximate in Unity. A wall with normal (1,0,0) gives
                    // a pure yaw whose up stays world up, so there is no flip; tilted results are
                    // turned 180 degrees about local forward.
                    if (_puttableGhostInstance.transform.up != Vector3.up)
                    {
                        _puttableGhostInstance.transform.Rotate(Vector3.forward, 180f, Space.Self);
                    }
                    
                    // The offset is applied again after snapping because the rotation assignments
                    // above discarded it.
                    _puttableGhostInstance.transform.localRotation *= Quaternion.Euler(_puttableRotationOffset);

                    _isAgainstSurface = true;
                    if (CanPuttableBePut())
                    {
                        _puttableGhostInstance.SetAbleToPutMaterial();
                    }
                    else
                    {
                        _puttableGhostInstance.SetUnableToPutMaterial();
                    }
                }
                else
                {
                    _puttableGhostInstance.SetUnableToPutMaterial();
                    _isAgainstSurface = false;
                }
                
                // While rotate is held, wall items spin about their local z (the surface normal)
                // and floor items about local y, at rotateSpeed degrees per second.
                if (rotatePuttableAction.action.inProgress)
                {
                    if (!_puttableGhostInstance.IsOnFloor)
                    {
                        _puttableRotationOffset += new Vector3(0, 0, rotateSpeed * Time.deltaTime);
                    }
                    else
                    {
                        _puttableRotationOffset += new Vector3(0, rotateSpeed * Time.deltaTime, 0);
                    }
                }
            }

            // Each set check returns true for an empty array, so an unassigned group unlocks its
            // achievement on the first unskipped frame.
            if (AreSovietItemsPut())
            {
                SteamManager.Instance.UnlockAchievement("ACH_DECORATIONS_SOVIET");
            }

            if (AreOtherGamesItemsPut())
            {
                SteamManager.Instance.UnlockAchievement("ACH_DECORATIONS_OTHER_GAMES");
            }

            if (AreMomPaintingsItemsPut())
            {
                SteamManager.Instance.UnlockAchievement("ACH_DECORATIONS_PAINTINGS_MOM");
            }

            // Counts upgrades and decorations placed at the same time, not the total ever placed.
            if (_upgradesAmount + _decorationsAmount >= 30)
            {
                SteamManager.Instance.UnlockAchievement("ACH_30_DECORATIONS_AT_ONCE");
            }
        }

        /// <summary>
        /// Commits the held ghost. Its transform is recorded by id, removal handlers are wired, it
        /// is parented to the bus, its button is blocked, the counters are updated, and
        /// OnPuttableGhostPut fires last.
        /// </summary>
        private void HandleMainInteraction(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }
            
            if (PauseMenu.IsPaused)
            {
                return;
            }

            if (!isHub)
            {
                return;
            }
            
            if (hubManagerSocket.Instance.IsHubObjectStateActive())
            {
                return;
            }
            
            if(_puttableGhostInstance == null)
            {
                return;
            }

            // A failed corner check or a missing surface raises OnUnableToPutPuttable, and the
            // ghost stays in hand.
            if (!CanPuttableBePut())
            {
                OnUnableToPutPuttable?.Invoke();
                return;
            }

            if (!_isAgainstSurface)
            {
                OnUnableToPutPuttable?.Invoke();
                return;
            }

            string puttableDataId = _activePuttableUI.DataId;

            // First throws if the button's id is not among the route data.
            PuttableData puttableData = _puttableDatas.First(pd => pd.Id == puttableDataId);

            // For wall items the forward axis equals the normal, so the 0.1 gap from Update
            // becomes 0.05.
            _puttableGhostInstance.transform.position -= _puttableGhostInstance.transform.forward * 0.05f;

            _putPuttablesTransforms.Add(puttableDataId, _puttableGhostInstance.transform);
            // Captured in a local so the closure still removes this item after the field is set to
            // null below.
            PuttableItem placedPuttableItem = _puttableGhostInstance;
            // Two handlers per item: one drops the saved transform and raises OnPuttableRemoved,
            // the other reverses the counters, frees the upgrade slot and drops the item from the
            // active lists.
            _puttableGhostInstance.OnRemoved += () =>
            {
                _putPuttablesTransforms.Remove(puttableDataId);
                OnPuttableRemoved?.Invoke();
            };
            _puttableGhostInstance.OnRemoved += () =>
            {
                if (puttableData.IsUpgrade)
                {
                    _upgradesAmount--;
                    ManageActivePuttablesUpgradesUI(puttableData, false);
                }
                else
                {
                    _decorationsAmount--;
                }
                UpdateUpgradeAmountTMP();
                _activePuttableDatas.Remove(puttableData);
                _activePuttableItems.Remove(placedPuttableItem);
            };
            // Parenting to the bus makes the later saved localPosition and localRotation relative
            // to it.
            _puttableGhostInstance.transform.SetParent(busObject.transform);
            _activePuttableUI.BlockPuttable();
            _activePuttableUI = null;

            _activePuttableDatas.Add(puttableData);
            _activePuttableItems.Add(_puttableGhostInstance);

            StartCoroutine(_puttableGhostInstance.SetIsInteractable(0f));

            _puttableGhostInstance.SetDefaultMaterial();
            
            // The ghost field is cleared before OnPuttableGhostPut fires, so subscribers see no
            // held ghost.
            _puttableGhostInstance = null;
            _puttableRotationOffset = Vector3.zero;

            if (puttableData.IsUpgrade)
            {
                _upgradesAmount++;
                ManageActivePuttablesUpgradesUI(puttableData, true);
            }
            else
            {
                _decorationsAmount++;
            }
            UpdateUpgradeAmountTMP();
            
            OnPuttableGhostPut?.Invoke();
        }

        /// <summary>
        /// Drops any held ghost and clears the selection. It is also called from
        /// ActivateDecoratingStateAction. The gameObject null test relies on Unity's overloaded
        /// null check for destroyed objects.
        /// </summary>
        public void CancelPuttingAction(InputAction.CallbackContext context)
        {
            if (gameObject == null || !enabled)
            {
                return;
            }
            
            if (PauseMenu.IsPaused)
            {
                return;
            }

            if (!isHub)
            {
                return;
            }
            
            if (hubManagerSocket.Instance.IsHubObjectStateActive())
            {
                return;
            }
            
            // With the pointer over UI nothing is cleared, so a cancel press on a panel keeps the
            // ghost.
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            if(_puttableGhostInstance != null)
            {
                Destroy(_puttableGhostInstance.gameObject);
                OnPuttableGhostDestroyed?.Invoke();
            }
            
            _puttableGhostInstance = null;
            _puttableRotationOffset = Vector3.zero;
            _activePuttableUI = null;
        }

        /// <summary>
        /// Enters decorating state and then drops any ghost in hand, so the menu never opens with a
        /// ghost still following the camera.
        /// </summary>
        public void ActivateDecoratingStateAction(InputAction.CallbackContext context)
        {
            if (!enabled)
            {
                return;
            }
            
            if (PauseMenu.IsPaused)
            {
                return;
            }
            
            if (hubManagerSocket.Instance.IsHubObjectStateActive())
            {
                return;
            }

            ActivateDecoratingState();
            CancelPuttingAction(context);
        }

        /// <summary>
        /// The toggle handler is removed while decorating and restored by ActivateRegularState.
        /// Calls should alternate: two ActivateRegularState calls in a row leave two handlers
        /// subscribed.
        /// </summary>
        public void ActivateDecoratingState()
        {
            stateController.ChangeState(StateControl.States.DecoratingState);
            activateDecoratingStateAction.action.performed -= ActivateDecoratingStateAction;
        }

        public void ActivateRegularState()
        {
            stateController.ChangeState(StateControl.States.RegularState);
            activateDecoratingStateAction.action.performed += ActivateDecoratingStateAction;
        }

        /// <summary>
        /// Creates the ghost for a chosen button. The upgrade cap is checked first, then any
        /// existing ghost is replaced, regular state is restored through the socket, and the button
        /// and data are attached before OnPuttableGhostSpawned fires.
        /// </summary>
        public void SpawnPuttableGhost(PuttableItem puttableItem, PuttableUI puttableUI, bool isOnFloor, bool ignoreCornersWhenPutting)
        {
            PuttableData puttableData = _puttableDatas.First(pd => pd.Id == puttableUI.DataId);
            // Example: with upgradesLimit 5 and five upgrades placed, a sixth upgrade only flashes
            // the counter red and plays the sound. Decorations are never capped.
            if (puttableData.IsUpgrade && _upgradesAmount >= upgradesLimit)
            {
                StartCoroutine(PlayTooManyUpgradesAnimation());
                tooManyUpgradesSound.Play();
                return;
            }
            
            if (_puttableGhostInstance != null)
            {
                Destroy(_puttableGhostInstance.gameObject);
                _puttableGhostInstance = null;
                _puttableRotationOffset = Vector3.zero;
            }

            // The 3-unit spawn point is overwritten on the next line using the item's own
            // GhostDistance.
            _puttableGhostInstance = Instantiate(puttableItem, _mainCam.transform.position + _mainCam.transform.forward * 3f, Quaternion.identity).GetComponent<PuttableItem>();
            _puttableGhostInstance.transform.position = _mainCam.transform.position + _mainCam.transform.forward * _puttableGhostInstance.GhostDistance;

            // Leaves decorating state, which also re-subscribes the decorating toggle.
            puttablesManagerSocket.Instance.ActivateRegularState();
            _activePuttableUI = puttableUI;
            _puttableGhostInstance.SetPuttableUI(puttableUI);
            _puttableGhostInstance.SetPuttableData(puttableData);
            _puttableGhostInstance.IsOnFloor = isOnFloor;
            _puttableGhostInstance.IgnoreCornersWhenPutting = ignoreCornersWhenPutting;

            OnPuttableGhostSpawned?.Invoke();
        }

        /// <summary>
        /// The ray tests both puttable and blocking layers, so a nearer blocking collider stops it.
        /// The result is true only when the first hit is on a puttable layer.
        /// </summary>
        private bool IsAgainstSurface(out RaycastHit hit)
        {
            LayerMask layerMask = (int)_puttableGhostInstance.PuttableLayerMask | (int)_puttableGhostInstance.PuttableBlockingLayersMask;

            if (Physics.Raycast(_mainCam.transform.position, _mainCam.transform.forward, out hit, _puttableGhostInstance.GhostDistance, layerMask))
            {
                // The shift binds tighter than the and: a hit on layer 8 gives 256, which is
                // non-zero only if bit 8 is set in the puttable mask.
                if ((1 << hit.collider.gameObject.layer & _puttableGhostInstance.PuttableLayerMask) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when every one of nine sample points on the ghost's back face has a puttable
        /// surface just behind it and no other placed item nearby. Items flagged to ignore corners
        /// skip the test entirely.
        /// </summary>
        private bool CanPuttableBePut()
        {
            if (_puttableGhostInstance.IgnoreCornersWhenPutting)
            {
                return true;
            }
            
            BoxCollider puttableCollider = _puttableGhostInstance.GetComponent<BoxCollider>();

            // The nine points are the centre, the two side edges and the rows above and below,
            // built from half the BoxCollider size. Width comes from x; the other axis is y for
            // wall items and z for floor items. A size x of 2 gives side offsets of plus and minus
            // 1.
            Vector3[] allVectors = new Vector3[9];

            Vector3 rightVector;
            Vector3 middleVector;
            Vector3 leftVector;
            
            Vector3 upRightVector;
            Vector3 upMiddleVector;
            Vector3 upLeftVector;
            
            Vector3 bottomRightVector;
            Vector3 bottomMiddleVector;
            Vector3 bottomLeftVector;

            if (!_puttableGhostInstance.IsOnFloor)
            {
                rightVector = puttableCollider.size.x * 0.5f * transform.right;
                // Scaling Vector3.zero keeps the middle point at the collider origin.
                middleVector = puttableCollider.size.x * 0.5f * Vector3.zero;
                leftVector = puttableCollider.size.x * 0.5f * -transform.right;
                
                upRightVector = (puttableCollider.size.x * 0.5f * transform.right) + (puttableCollider.size.y * 0.5f * transform.up);
                upMiddleVector = (puttableCollider.size.x * 0.5f * Vector3.zero) + (puttableCollider.size.y * 0.5f * transform.up);
                upLeftVector = (puttableCollider.size.x * 0.5f * -transform.right) + (puttableCollider.size.y * 0.5f * transform.up);
                
                bottomRightVector = (puttableCollider.size.x * 0.5f * transform.right) + (puttableCollider.size.y * 0.5f * -transform.up);
                bottomMiddleVector = (puttableCollider.size.x * 0.5f * Vector3.zero) + (puttableCollider.size.y * 0.5f * -transform.up);
                bottomLeftVector = (puttableCollider.size.x * 0.5f * -transform.right) + (puttableCollider.size.y * 0.5f * -transform.up);
            }
            else
            {
                rightVector = puttableCollider.size.x * 0.5f * transform.right;
                middleVector = puttableCollider.size.x * 0.5f * Vector3.zero;
                leftVector = puttableCollider.size.x * 0.5f * -transform.right;
                
                upRightVector = (puttableCollider.size.x * 0.5f * transform.right) + (puttableCollider.size.z * 0.5f * transform.forward);
                upMiddleVector = (puttableCollider.size.x * 0.5f * Vector3.zero) + (puttableCollider.size.z * 0.5f * transform.forward);
                upLeftVector = (puttableCollider.size.x * 0.5f * -transform.right) + (puttableCollider.size.z * 0.5f * transform.forward);
                
                bottomRightVector = (puttableCollider.size.x * 0.5f * transform.right) + (puttableCollider.size.z * 0.5f * -transform.forward);
                bottomMiddleVector = (puttableCollider.size.x * 0.5f * Vector3.zero) + (puttableCollider.size.z * 0.5f * -transform.forward);
                bottomLeftVector = (puttableCollider.size.x * 0.5f * -transform.right) + (puttableCollider.size.z * 0.5f * -transform.forward);
            }

            // TransformPoint maps each offset through the collider transform, so its position,
            // rotation and scale all apply.
            allVectors[0] = puttableCollider.transform.TransformPoint(rightVector);
            allVectors[1] = puttableCollider.transform.TransformPoint(middleVector);
            allVectors[2] = puttableCollider.transform.TransformPoint(leftVector);
            allVectors[3] = puttableCollider.transform.TransformPoint(upRightVector);
            allVectors[4] = puttableCollider.transform.TransformPoint(upMiddleVector);
            allVectors[5] = puttableCollider.transform.TransformPoint(upLeftVector);
            allVectors[6] = puttableCollider.transform.TransformPoint(bottomRightVector);
            allVectors[7] = puttableCollider.transform.TransformPoint(bottomMiddleVector);
            allVectors[8] = puttableCollider.transform.TransformPoint(bottomLeftVector);

            foreach (Vector3 v in allVectors)
            {
                // Each point needs a puttable surface within 0.15 along the ghost's back
                // direction: down for floor items, backward for wall items.
                if (!Physics.Raycast(v, _puttableGhostInstance.IsOnFloor ? -_puttableGhostInstance.transform.up : -_puttableGhostInstance.transform.forward, 0.15f, _puttableGhostInstance.PuttableLayerMask))
                {
                    return false;
                }

                // Any item-layer collider within 0.1 of a point, other than the ghost itself,
                // blocks placement.
                var puttableItemsCloseEnough = Physics.OverlapSphere(v, 0.1f, _puttableGhostInstance.PuttableItemLayerMask);

                foreach (Collider c in puttableItemsCloseEnough)
                {
                    if (c.gameObject != _puttableGhostInstance.gameObject)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Unlocks every button whose id is known route data. _unlockedPuttables is not changed, so
        /// this is not saved.
        /// </summary>
        public void UnlockAllPuttablesTemp()
        {
            for (int i = 0; i < _puttableUIs.Count; i++)
            {
                if(_puttableDatas.Find(pd => pd.Id == _puttableUIs[i].DataId) == null)
                {
                    continue;
                }
                _puttableUIs[i].UnlockPuttable();
            }
        }

        /// <summary>
        /// Only ids seeded in Start can be unlocked; unknown ids are ignored.
        /// </summary>
        public void UnlockPuttable(string puttableId)
        {
            if (_unlockedPuttables.ContainsKey(puttableId))
            {
                _unlockedPuttables[puttableId] = true;
            }
        }

        public bool IsPuttableUnlocked(string puttableId)
        {
            return _unlockedPuttables.ContainsKey(puttableId) && _unlockedPuttables[puttableId];
        }

        /// <summary>
        /// Returns false for ids that match no route data.
        /// </summary>
        public bool IsPuttableUpgrade(string puttableId)
        {
            PuttableData puttableData = _puttableDatas.Find(pd => pd.Id == puttableId);
            if (puttableData is not null)
            {
                return puttableData.IsUpgrade;
            }
            return false;
        }

        /// <summary>
        /// Removes the placed item matching this data: it frees its upgrade slot, drops it from the
        /// active lists and saved transforms, and calls Interact(null) on the item.
        /// </summary>
        public void RemovePuttable(PuttableData puttableData)
        {
            if (puttableData == null)
            {
                return;
            }

            // Handle the specific case for upgrades
            if (puttableData.IsUpgrade)
            {
                ManageActivePuttablesUpgradesUI(puttableData, false);
            }

            _activePuttableDatas.Remove(puttableData);

            PuttableItem puttableItem = _activePuttableItems.Find(item => item.Data == puttableData);
            puttableItem.Interact(null);
            _activePuttableItems.Remove(puttableItem);

            _putPuttablesTransforms.Remove(puttableData.Id);

            OnPuttableRemoved?.Invoke();
        }

        /// <summary>
        /// Three phases: apply saved unlocks, spawn saved items at their local positions, then
        /// apply saved rotations. The hub then shows progress arrows along each route.
        /// </summary>
        public void LoadData(DataPersistance.GameData data)
        {
            if (isTutorial)
            {
                return;
            }
            
            // Only true flags are applied; ids saved as false keep the locked default.
            foreach (var unlockPair in data.PuttablesUnlocked)
            {
                // Looking up the pair's own key returns the same value as unlockPair.Value.
                data.PuttablesUnlocked.TryGetValue(unlockPair.Key, out bool unlocked);

                if (unlocked)
                {
                    _unlockedPuttables[unlockPair.Key] = unlocked;

                    if (_puttableUIs.Count > 0)
                    {
                        PuttableUI puttableUI = _puttableUIs.Find(pui => pui.DataId == unlockPair.Key);
                        if (puttableUI != null)
                        {
                            puttableUI.UnlockPuttable();
                        }
                    }
                }
            }

            foreach (var transformPair in data.PuttablesPositions)
            {
                data.PuttablesPositions.TryGetValue(transformPair.Key, out Vector3 position);

                if (isHub)
                {
                    // Template data is excluded, and First throws if no non-template data has the
                    // saved id.
                    PuttableData puttableData = _puttableDatas
                        .Where(pd => !pd.IsTemplate)
                        .First(pd => pd.Id == transformPair.Key);

                    if (puttableData != null)
                    {
                        // Instantiated under the bus, then localPosition is set, because saved
                        // positions are local to the bus.
                        _putPuttablesTransforms[transformPair.Key] = Instantiate(puttableData.Puttable, position, Quaternion.identity, busObject.transform).transform;
                        _putPuttablesTransforms[transformPair.Key].localPosition = position;
                        PuttableItem puttableComponent = _putPuttablesTransforms[transformPair.Key].GetComponent<PuttableItem>();
                        // The loaded item becomes interactable after 0.5 seconds, unlike the zero
                        // delay used on manual placement.
                        StartCoroutine(puttableComponent.SetIsInteractable(0.5f));

                        // These are the same two removal handlers as in HandleMainInteraction, so
                        // loaded and hand-placed items are undone the same way.
                        puttableComponent.OnRemoved += () =>
                        {
                            _putPuttablesTransforms.Remove(transformPair.Key);
                            OnPuttableRemoved?.Invoke();
                        };
                        puttableComponent.OnRemoved += () =>
                        {
                            if (puttableData.IsUpgrade)
                            {
                                _upgradesAmount--;
                                ManageActivePuttablesUpgradesUI(puttableData, false);
                            }
                            else
                            {
                                _decorationsAmount--;
                            }
                            UpdateUpgradeAmountTMP();
                            _activePuttableDatas.Remove(puttableData);
                            _activePuttableItems.Remove(puttableComponent);
                        };

                        // The button is blocked and linked only if a matching button exists.
                        PuttableUI puttableUI = _puttableUIs.Find(pui => pui.DataId == transformPair.Key);
                        if (puttableUI != null)
                        {
                            puttableUI.BlockPuttable();
                            puttableComponent.SetPuttableUI(puttableUI);
                            puttableComponent.SetPuttableData(puttableData);
                        }

                        // Loaded upgrades are counted and slotted without checking upgradesLimit.
                        if (puttableData.IsUpgrade)
                        {
                            _upgradesAmount++;
                            ManageActivePuttablesUpgradesUI(puttableData, true);
                        }
                        else
                        {
                            _decorationsAmount++;
                        }
                        _activePuttableDatas.Add(puttableData);
                        _activePuttableItems.Add(puttableComponent);
                        UpdateUpgradeAmountTMP();
                    }
                }
                else
                {
                    // Non-hub scenes spawn the data's InGamePrefab, with no removal handlers,
                    // counters or UI links.
                    _putPuttablesTransforms[transformPair.Key] = Instantiate(_puttableDatas.First(pd => pd.Id == transformPair.Key).Puttable.InGamePrefab, position, Quaternion.identity, busObject.transform).transform;
                    _putPuttablesTransforms[transformPair.Key].localPosition = position;
                }
            }

            foreach (var rotationPair in data.PuttablesRotations)
            {
                data.PuttablesRotations.TryGetValue(rotationPair.Key, out Quaternion rotation);

                // Each rotation is applied to the transform created above under the same id.
                _putPuttablesTransforms[rotationPair.Key].localRotation = rotation;
            }

            if (!isHub)
            {
                return;
            }
                
            // Walks each route chain and shows an arrow on every button whose own item and the
            // next item are both unlocked, stopping at the first gap. Example: A, B unlocked, C
            // locked, D unlocked gives an arrow on A only. The last item never gets one because
            // its next is null.
            foreach (Route route in routes)
            {
                for (int i = 0;  i < route.PuttableDatas.Count; i++)
                {
                    PuttableData puttableData = route.PuttableDatas[i];
                    PuttableData nextPuttableData = (i + 1 < (route.PuttableDatas.Count)) ? route.PuttableDatas[i + 1] : null;

                    PuttableUI currentPuttableUI = _puttableUIs.Find(pui => pui.DataId == puttableData.Id);
                    PuttableUI nextPuttableUI = _puttableUIs.Find(pui => pui.DataId == nextPuttableData?.Id);

                    if (!currentPuttableUI.IsUnlocked)
                    {
                        break;
                    }

                    if (nextPuttableUI == null || !nextPuttableUI.IsUnlocked)
                    {
                        break;
                    }

                    currentPuttableUI.ShowArrow();
                }

                for (int i = 0; i < route.NightPuttableDatas.Count; i++)
                {
                    PuttableData puttableData = route.NightPuttableDatas[i];
                    PuttableData nextPuttableData = (i + 1 < (route.NightPuttableDatas.Count)) ? route.NightPuttableDatas[i + 1] : null;

                    PuttableUI currentPuttableUI = _puttableUIs.Find(pui => pui.DataId == puttableData.Id);
                    PuttableUI nextPuttableUI = _puttableUIs.Find(pui => pui.DataId == nextPuttableData?.Id);

                    if (!currentPuttableUI.IsUnlocked)
                    {
                        break;
                    }

                    if (nextPuttableUI == null || !nextPuttableUI.IsUnlocked)
                    {
                        break;
                    }

                    currentPuttableUI.ShowArrow();
                }
            }
        }

        /// <summary>
        /// Unlock flags are merged per key, and keys not held here are kept. The hub then rewrites
        /// all positions and rotations from the placed items; other scenes leave them untouched.
        /// </summary>
        public void SaveData(ref DataPersistance.GameData data)
        {
            foreach (var unlockPair in _unlockedPuttables)
            {
                // Removing and re-adding overwrites the value without the exception Add throws on
                // a duplicate key.
                if (data.PuttablesUnlocked.ContainsKey(unlockPair.Key))
                {
                    data.PuttablesUnlocked.Remove(unlockPair.Key);
                }
                data.PuttablesUnlocked.Add(unlockPair.Key, unlockPair.Value);
            }

            if (!isHub)
            {
                return;
            }

            data.PuttablesPositions.Clear();
            data.PuttablesRotations.Clear();

            foreach (var transformPair in _putPuttablesTransforms)
            {
                data.PuttablesPositions.Add(transformPair.Key, transformPair.Value.localPosition);
                data.PuttablesRotations.Add(transformPair.Key, transformPair.Value.localRotation);
            }
        }

        /// <summary>
        /// Fills the hover preview. Template data shows only its name, icon and label background;
        /// the rest also shows a description, the type, a note sprite and an equipped label.
        /// </summary>
        private void HandlePuttableUIPointerEnter(PuttableData puttableData)
        {
            choosePuttablePreviewPanel.SetActive(true);

            choosePuttablePreviewImageLabelBackground.sprite = puttableData.IsUpgrade ? upgradeLabelBackground : decorationLabelBackground;

            choosePuttablePreviewImage.sprite = puttableData.PuttableIcon;

            choosePuttablePreviewNameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetPuttableItemsString(puttableData.PuttableNameTag);

            if (!puttableData.IsTemplate)
            {
                choosePuttablePreviewDescriptionLocalizeEvent.gameObject.SetActive(true);
                choosePuttablePreviewTypeImage.gameObject.SetActive(true);
                choosePuttablePreviewTypeLocalizeEvent.gameObject.SetActive(true);

                string key = "";

                // The first route listing the item decides the key. Day items are found through
                // the notes dictionary's values; night items are found in the night list and
                // looked up in the night notes dictionary. A miss there yields a default pair with
                // a null key.
                foreach (Route route in routes)
                {
                    if (route.NotesPuttableDatas.Values.Contains(puttableData))
                    {
                        key = route.NotesPuttableDatas.FirstOrDefault(n => n.Value == puttableData).Key;
                        break;
                    }
                    else if (route.NightPuttableDatas.Contains(puttableData))
                    {
                        key = route.NightNotesPuttableDatas.FirstOrDefault(n => n.Value == puttableData).Key;
                        break;
                    }
                }
                
                Sprite noteSprite;

                // The letters S and A to E choose a note sprite; an empty or null key, or any
                // other value, clears the image.
                switch (key)
                {
                    case "S":
                        noteSprite = sNoteSprite;
                        break;
                    
                    case "A":
                        noteSprite = aNoteSprite;
                        break;
                    
                    case "B":
                        noteSprite = bNoteSprite;
                        break;
                    
                    case "C":
                        noteSprite = cNoteSprite;
                        break;
                    
                    case "D":
                        noteSprite = dNoteSprite;
                        break;
                    
                    case "E":
                        noteSprite = eNoteSprite;
                        break;
                    
                    default:
                        noteSprite = null;
                        break;
                }
                
                choosePuttableNoteImage.sprite = noteSprite;

                // Shows the equipped label when the item is currently placed.
                if (_activePuttableDatas.Contains(puttableData))
                {
                    choosePuttablePreviewEquippedLabel.SetActive(true);
                }
                else
                {
                    choosePuttablePreviewEquippedLabel.SetActive(false);
                }
                
                choosePuttablePreviewDescriptionLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetPuttableItemsString(puttableData.PuttableDescriptionTag);

                choosePuttablePreviewTypeImage.sprite = puttableData.IsUpgrade ? upgradeIcon : decorationIcon;
                choosePuttablePreviewTypeLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetPuttableItemsString(puttableData.IsUpgrade ? upgradeTag : decorationTag);
            }
            else
            {
                choosePuttablePreviewDescriptionLocalizeEvent.gameObject.SetActive(false);
                choosePuttablePreviewTypeImage.gameObject.SetActive(false);
                choosePuttablePreviewTypeLocalizeEvent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the preview and clears its main sprites and string references.
        /// </summary>
        private void HandlePuttableUIPointerExit(PuttableData puttableData)
        {
            choosePuttablePreviewPanel.SetActive(false);

            choosePuttablePreviewImage.sprite = null;

            choosePuttablePreviewTypeImage.sprite = null;

            choosePuttablePreviewNameLocalizeEvent.StringReference.Clear();

            choosePuttablePreviewDescriptionLocalizeEvent.StringReference.Clear();

            choosePuttablePreviewTypeLocalizeEvent.StringReference.Clear();
        }

        /// <summary>
        /// Nothing is written when the main counter text is unassigned. With 3 upgrades and a limit
        /// of 5 both texts read "3/5".
        /// </summary>
        private void UpdateUpgradeAmountTMP()
        {
            if (upgradesAmountTMP == null)
            {
                return;
            }
            
            upgradesAmountTMP.text = $"{_upgradesAmount}/{upgradesLimit}";
            upgradesAmountTMPPanel.text = $"{_upgradesAmount}/{upgradesLimit}";
        }

        /// <summary>
        /// Fades the panel text and image to red over 0.25 seconds and then back to white. Each
        /// yield waits on the image fade while the text fade runs alongside it.
        /// </summary>
        private IEnumerator PlayTooManyUpgradesAnimation()
        {
            StartCoroutine(StaticUtils.ChangeTMPColor(upgradesAmountTMPPanel, Color.red, 0.25f));
            yield return StartCoroutine(StaticUtils.ChangeImageColor(upgradesAmountImagePanel, Color.red, 0.25f));
            StartCoroutine(StaticUtils.ChangeTMPColor(upgradesAmountTMPPanel, Color.white, 0.25f));
            yield return StartCoroutine(StaticUtils.ChangeImageColor(upgradesAmountImagePanel, Color.white, 0.25f));
        }

        /// <summary>
        /// True only when every id in the group has a placed item; an empty group returns true.
        /// </summary>
        private bool AreSovietItemsPut()
        {
            foreach (var item in sovietItemsDatas)
            {
                if (!_putPuttablesTransforms.ContainsKey(item.Id))
                {
                    return false;
                }
            }
            return true;
        }

        private bool AreOtherGamesItemsPut()
        {
            foreach (var item in otherGamesItemsDatas)
            {
                if (!_putPuttablesTransforms.ContainsKey(item.Id))
                {
                    return false;
                }
            }
            return true;
        }

        private bool AreMomPaintingsItemsPut()
        {
            foreach (var item in momPaintingsItemsDatas)
            {
                if (!_putPuttablesTransforms.ContainsKey(item.Id))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Adding fills the first non-full slot, and nothing happens when all slots are full.
        /// Removing clears the first full slot holding this data and shifts each following full
        /// slot one left until an empty slot. Example: [A,B,C,empty] minus A gives
        /// [B,C,empty,empty].
        /// </summary>
        private void ManageActivePuttablesUpgradesUI(PuttableData data, bool isAdding)
        {
            for (int i = 0; i < activePuttablesUpgradesUIs.Count; i++)
            {
                if (isAdding)
                {
                    if (!activePuttablesUpgradesUIs[i].IsFull)
                    {
                        activePuttablesUpgradesUIs[i].SetSlotItemData(data);
                        return;
                    }
                }
                else
                {
                    if (activePuttablesUpgradesUIs[i].IsFull && activePuttablesUpgradesUIs[i].PuttableData == data)
                    {
                        activePuttablesUpgradesUIs[i].ResetSlot();
                        for (int j = i + 1; j < activePuttablesUpgradesUIs.Count; j++)
                        {
                            if (!activePuttablesUpgradesUIs[j].IsFull)
                            {
                                return;
                            }
                            activePuttablesUpgradesUIs[j - 1].SetSlotItemData(activePuttablesUpgradesUIs[j].PuttableData);
                            activePuttablesUpgradesUIs[j].ResetSlot();
                        }
                        return;
                    }
                }   
            }
        }

        /// <summary>
        /// Only hub instances subscribed in Start, so only they unsubscribe here.
        /// </summary>
        private void OnDestroy()
        {
            if (!isHub)
            {
                return;
            }
            
            activateDecoratingStateAction.action.performed -= ActivateDecoratingStateAction;
            cancelPuttinAction.action.performed -= CancelPuttingAction;
            interactionMainControl.action.performed -= HandleMainInteraction;
        }
    }
}
