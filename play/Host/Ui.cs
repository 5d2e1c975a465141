// Host: builders for a scene's UI objects (RectTransform nodes, texts, buttons, sliders, toggles,
// dropdowns, images); change listeners stand for the scene's persistent UnityEvent calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    public static class Ui
    {
        /// <summary>A UI object (RectTransform) under parent; panels are plain nodes.</summary>
        public static GameObject Node(string name, GameObject parent, bool active = true)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        public static TMP_Text Text(string name, GameObject parent, string text = "")
        {
            var t = Node(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, GameObject parent, Sprite sprite = null)
        {
            var image = Node(name, parent).AddComponent<Image>();
            image.sprite = sprite;
            return image;
        }

        public static Button Button(string name, GameObject parent, params UnityAction[] onClick)
        {
            var b = Node(name, parent).AddComponent<Button>();
            foreach (var call in onClick) b.onClick.AddListener(call);
            return b;
        }

        /// <summary>A slider over [min, max] (set before its listener, so setting it up raises nothing).</summary>
        public static Slider Slider(string name, GameObject parent, float min, float max, UnityAction<float> onChange)
        {
            var s = Node(name, parent).AddComponent<Slider>();
            s.minValue = min;
            s.maxValue = max;
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        public static Toggle Toggle(string name, GameObject parent, UnityAction<bool> onChange)
        {
            var t = Node(name, parent).AddComponent<Toggle>();
            t.onValueChanged.AddListener(onChange);
            return t;
        }

        public static TMP_Dropdown Dropdown(string name, GameObject parent, IEnumerable<string> options, UnityAction<int> onChange)
        {
            var d = Node(name, parent).AddComponent<TMP_Dropdown>();
            if (options != null) d.AddOptions(new List<string>(options));
            d.onValueChanged.AddListener(onChange);
            return d;
        }
    }
}
