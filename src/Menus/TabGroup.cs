/*
 * Keeps one selected tab. Selecting a tab shows its ObjectToSwap, hides the others' and can swap a
 * shared image's sprite. TabButton forwards pointer events here, and the left and right input
 * actions step through the list with wrap-around. Disabled entries are ignored by the pointer,
 * arrow and SelectTab paths. A global input listener keeps keyboard and gamepad navigation
 * working: it scrolls the selected element into view and, when nothing is selected, selects the
 * active tab's FirstItem. ResetTabs runs before each sprite change so only the selected tab keeps
 * its active look.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Menus
{
    public class TabGroup : MonoBehaviour
    {
        /// <summary>
        /// The order here is the order the left and right actions step through.
        /// </summary>
        [SerializeField] private List<TabData> tabDatas;
        [SerializeField] private Image imageToSwap;
        [Space]
        [SerializeField] private TabButton selectedTab;
        private TabData _selectedTabData;

        [Header("Input action")] 
        [SerializeField] private InputActionReference leftTabAction;
        [SerializeField] private InputActionReference rightTabAction;
        
        private void Start()
        {
            // Idles every tab except the preselected one before the preselected one gets its
            // active sprite.
            ResetTabs();

            if (selectedTab != null)
            {
                selectedTab.SetActiveSprite();   
            }

            foreach (var td in tabDatas)
            {
                if (td.TabButton == selectedTab)
                {
                    // Only the preselected tab's content stays visible, and its entry is
                    // remembered for the input listener.
                    td.ObjectToSwap.SetActive(true);
                    _selectedTabData = td;
                }
                else
                    td.ObjectToSwap.SetActive(false);
            }
            
            if (leftTabAction)
                leftTabAction.action.performed += OnLeftTabAction;
            if (rightTabAction)
                rightTabAction.action.performed += OnRightTabAction;

            // Handle Switch device input change while in this menu
            InputSystem.onActionChange += (obj, change) =>
            {
                if (change == InputActionChange.ActionPerformed)
                {
                    var device = ((InputAction)obj).activeControl.device;

                    // Skips when no tab is selected or the group's content is hidden, so the
                    // listener does nothing while this menu is closed.
                    if (selectedTab == null || _selectedTabData.ObjectToSwap == null || !selectedTab.enabled || !_selectedTabData.ObjectToSwap.activeInHierarchy)
                        return;

                    if (device is Gamepad or Keyboard)
                    {
                        // Gamepad or keyboard navigation scrolls the enclosing ScrollRect so the
                        // newly selected element is visible.
                        var current = EventSystem.current.currentSelectedGameObject;
                        if (current != null)
                        {
                            ScrollToSelected(current.GetComponent<RectTransform>());
                        }
                    }
        
                    // A live selection is left alone. An empty or hidden one is replaced by the
                    // tab's FirstItem, so switching from mouse to pad gives navigation a starting
                    // point.
                    if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.activeInHierarchy) return;
        
                    if (device is Gamepad or Keyboard)
                    {
                        EventSystem.current.SetSelectedGameObject(_selectedTabData.FirstItem);
                    }
                }
            };
        }

        public void OnTabEntered(TabButton tabButton)
        {
            // Disabled tabs ignore hover.
            if (tabDatas.Find(td => td.TabButton == tabButton).IsDisabled) return;
            
            ResetTabs();

            // ResetTabs idles the other tabs first, so only this tab shows hover; on the selected
            // tab, SetHoverSprite picks the active-hover pair.
            tabButton.SetHoverSprite();
        }

        public void OnTabExit(TabButton tabButton)
        {
            if (tabDatas.Find(td => td.TabButton == tabButton).IsDisabled) return;
            
            ResetTabs();

            // ResetTabs skips the selected tab, so its active-hover sprite left from hovering is
            // replaced with the plain active one here.
            if (selectedTab != null && tabButton == selectedTab)
            {
                tabButton.SetActiveSprite();
            }
        }

        public void OnTabSelected(TabButton tabButton)
        {
            if (tabDatas.Find(td => td.TabButton == tabButton).IsDisabled) return;
            
            // selectedTab is updated before ResetTabs so that the previous tab gets idled and the
            // new one is skipped.
            selectedTab = tabButton;
            _selectedTabData = tabDatas.Find(td => td.TabButton == tabButton);

            ResetTabs();
            tabButton.SetActiveSprite();

            foreach (var td in tabDatas)
            {
                if (td.TabButton == tabButton)
                {
                    td.ObjectToSwap.SetActive(true);
                }
                else
                    td.ObjectToSwap.SetActive(false);
            }
            
            if (imageToSwap != null)
            {
                // The shared image is left unchanged when the group has none.
                imageToSwap.sprite = tabDatas.Find(td => td.TabButton == tabButton).SpriteToSwap;
            }
        }

        public void ResetTabs()
        {
            foreach (var btn in tabDatas.Select(td => td.TabButton))
            {
                // The selected tab is skipped so its active or active-hover sprite stays.
                if (selectedTab != null && btn == selectedTab) continue;
                btn.SetIdleSprite();
            }
        }

        private void OnLeftTabAction(InputAction.CallbackContext context)
        {
            if (!context.performed) return;

            // The action asset outlives this component, so a destroyed or inactive group ignores
            // presses.
            if (gameObject == null) return;
            
            if (!gameObject.activeInHierarchy)
                return;
            
            int index = tabDatas.FindIndex(td => td.TabButton == selectedTab);

            // Example with four tabs: selected index 2 moves to 1. Index 0, or a disabled previous
            // tab, jumps to the last tab, unless that one is also disabled.
            if (index > 0 && !tabDatas[index - 1].IsDisabled)
            {
                OnTabSelected(tabDatas[index - 1].TabButton);
            }
            else
            {
                if (!tabDatas[tabDatas.Count - 1].IsDisabled)
                    OnTabSelected(tabDatas[tabDatas.Count - 1].TabButton);
            }
        }
        private void OnRightTabAction(InputAction.CallbackContext context)
        {
            if (!context.performed) return;

            if (gameObject == null) return;
            
            if (!gameObject.activeInHierarchy)
                return;
            
            int index = tabDatas.FindIndex(td => td.TabButton == selectedTab);

            // Mirror of the left action. With four tabs, index 1 moves to 2, while index 3 or a
            // disabled next tab wraps to index 0, unless that one is disabled.
            if (index < tabDatas.Count - 1 && !tabDatas[index + 1].IsDisabled)
            {
                OnTabSelected(tabDatas[index + 1].TabButton);
            }
            else
            {
                if (!tabDatas[0].IsDisabled)
                    OnTabSelected(tabDatas[0].TabButton);
            }
        }

        public void SelectTab(int index)
        {
            // Out-of-range or disabled indexes are ignored without error.
            if (index < 0 || index >= tabDatas.Count) return;
            if (tabDatas[index].IsDisabled) return;
            
            OnTabSelected(tabDatas[index].TabButton);
        }

        public void DisableTab(int index)
        {
            if (index < 0 || index >= tabDatas.Count) return;
            
            var temp = tabDatas[index];
            temp.IsDisabled = true;
            // Disabling leaves the current selection as it is; it grays the tab and blocks later
            // hover, click and navigation onto it.
            temp.TabButton.SetDisabledMaterial();
            
            tabDatas[index] = temp;
        }
        
        private void ScrollToSelected(RectTransform target)
        {
            var scroll = target.GetComponentInParent<ScrollRect>();
            if (target == null || scroll == null || scroll.content == null)
                return;

            RectTransform viewport = scroll.viewport;
            RectTransform content = scroll.content;

            Vector3[] viewportCorners = new Vector3[4];
            Vector3[] targetCorners = new Vector3[4];

            viewport.GetWorldCorners(viewportCorners);
            target.GetWorldCorners(targetCorners);

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1
            // gives the top edge and index 0 the bottom.
            float viewportTop = viewportCorners[1].y;
            float viewportBottom = viewportCorners[0].y;
            float targetTop = targetCorners[1].y;
            float targetBottom = targetCorners[0].y;

            // ✅ If element is fully visible, don't modify scroll at all
            if (targetTop <= viewportTop && targetBottom >= viewportBottom)
                return;

            float contentHeight = content.rect.height;
            float viewportHeight = viewport.rect.height;

            Vector3 localTop = content.InverseTransformPoint(targetCorners[1]);
            Vector3 localBottom = content.InverseTransformPoint(targetCorners[0]);

            float offset;
            if (targetTop > viewportTop) // element is ABOVE viewport → align to top
            {
                offset = Mathf.Abs(localTop.y);
            }
            else // element is BELOW viewport → align to bottom
            {
                // Aligning to the bottom subtracts one viewport height, so the target's bottom
                // edge lands at the bottom of the visible range.
                offset = Mathf.Abs(localBottom.y) - viewportHeight;
            }

            // Offset divided by the scrollable range gives the fraction scrolled from the top;
            // verticalNormalizedPosition is 1 at the top, hence 1 minus it. Example: content 1000,
            // viewport 400, target bottom at local y -700 gives offset 300, fraction 300/600 =
            // 0.5, position 0.5.
            float normalizedPosition = offset / (contentHeight - viewportHeight);
            scroll.verticalNormalizedPosition = Mathf.Clamp01(1 - normalizedPosition);
        }

        private void OnDestroy()
        {
            // The actions are subscribed in Start and removed here, since the referenced action
            // assets would keep these handlers after this object is destroyed.
            if (leftTabAction != null)
                leftTabAction.action.performed -= OnLeftTabAction;
            if (rightTabAction != null)
                rightTabAction.action.performed -= OnRightTabAction;
        }
    }
}
