/*
 * Draws one tab from a left image and a right image, either of which may be unassigned. It hands
 * pointer enter, exit and click events to its TabGroup, which decides which sprite state to apply.
 * Idle, hover, active and active-hover sprites come in left and right pairs, and a grayscale
 * material marks a disabled tab.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Menus
{
    public class TabButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private TabGroup tabGroup;
        [SerializeField] private Image leftImage;
        [SerializeField] private Image rightImage;
        [Space]
        [SerializeField] private Sprite leftTabIdle;
        [SerializeField] private Sprite leftTabHover;
        [SerializeField] private Sprite leftTabActive;
        [SerializeField] private Sprite leftTabActiveHover;
        [Space]
        [SerializeField] private Sprite rightTabIdle;
        [SerializeField] private Sprite rightTabHover;
        [SerializeField] private Sprite rightTabActive;
        [SerializeField] private Sprite rightTabActiveHover;
        [Space]
        [SerializeField] private Material grayscaleMaterial;
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Selection, the disabled check and resetting the other tabs all happen in the group.
            tabGroup.OnTabSelected(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The group chooses when to apply the hover sprite so it can first reset the other
            // tabs.
            tabGroup.OnTabEntered(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            tabGroup.OnTabExit(this);
        }

        public void SetIdleSprite()
        {
            // Each setter null-checks both images, so a tab with only one half still works.
            if (leftImage != null)
                leftImage.sprite = leftTabIdle;
            
            if (rightImage != null)
                rightImage.sprite = rightTabIdle;
        }

        public void SetHoverSprite()
        {
            // The active state is read from the right image's current sprite, or the left one's when
            // there is no right image. Hovering an active tab shows the active-hover pair rather than plain hover.
            if (rightImage != null ? rightImage.sprite == rightTabActive : leftImage != null && leftImage.sprite == leftTabActive)
            {
                if (leftImage != null)
                    leftImage.sprite = leftTabActiveHover;
                if (rightImage != null)
                    rightImage.sprite = rightTabActiveHover;
                
                return;
            }
            
            if (leftImage != null)
                leftImage.sprite = leftTabHover;
            if (rightImage != null)
                rightImage.sprite = rightTabHover;
        }

        public void SetActiveSprite()
        {
            if (leftImage != null)
                leftImage.sprite = leftTabActive;
            
            if (rightImage != null)
                rightImage.sprite = rightTabActive;
        }

        public void SetDisabledMaterial()
        {
            // Only the material changes here; the group's IsDisabled flag is what stops the tab
            // from reacting.
            if (leftImage != null)
                leftImage.material = grayscaleMaterial;
            
            if (rightImage != null)
                rightImage.material = grayscaleMaterial;
        }
    }
}
