// Stand-in for the Unity UI package (UnityEngine.UI): graphics, images and the selectable
// controls. Controls keep their values and raise their events; the host presses buttons with Press().
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// UI controls that raise their change events only when a setter actually changes the stored
    /// value. Slider and Scrollbar clamp first, so a set that clamps to the current value raises
    /// nothing. Graphic lazily creates one default material that all graphics without their own
    /// share. Buttons are clicked through Press.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultMaterial;
        private Material _material;

        public virtual Color color { get; set; } = Color.white;

        /// <summary>The assigned material, or the shared default UI material when none is.</summary>
        public virtual Material material
        {
            get => _material != null ? _material : s_defaultMaterial ??= new Material((Shader)null) { name = "Default UI Material" };
            set => _material = value;
        }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>Host: a click (ignored while the button is disabled, inactive or not interactable).</summary>
        public void Press()
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }

    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float _value, _minValue, _maxValue = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => _minValue; set { _minValue = value; Set(_value, true); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (v == _value) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        private float _value;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get => _value;
            set { var v = Mathf.Clamp01(value); if (v == _value) return; _value = v; onValueChanged.Invoke(v); }
        }
    }

    /// <summary>Keeps the normalized scroll position (0 = bottom, 1 = top); content is not moved.</summary>
    public class ScrollRect : UIBehaviour
    {
        private float _vertical = 1f;
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public float verticalNormalizedPosition { get => _vertical; set => _vertical = Mathf.Clamp01(value); }
    }
}
