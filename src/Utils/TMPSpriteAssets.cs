using TMPro;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// The button sprite sheets used in tutorial texts and, per device, which sprite of a sheet
    /// shows which binding path. Each sheet asset must be named exactly like its property, because
    /// the sprite tags name the sheet with nameof.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/TMP Sprite Assets")]
    public class TMPSpriteAssets : ScriptableObject
    {
        [SerializeField] private TMP_SpriteAsset keyboardButtonsSheet;
        [SerializeField] private TMP_SpriteAsset ps4ButtonsSheet;
        [SerializeField] private TMP_SpriteAsset xboxOneButtonsSheet;
        [SerializeField] private KeyboardBindingPathName[] keyboardBindingPathNames;
        [SerializeField] private GamepadPS4BindingPathName[] gamepadPS4BindingPathNames;
        [SerializeField] private GamepadXboxOneBindingPathName[] gamepadXboxOneBindingPathNames;

        public TMP_SpriteAsset KeyboardButtonsSheet => keyboardButtonsSheet;
        public TMP_SpriteAsset PS4ButtonsSheet => ps4ButtonsSheet;
        public TMP_SpriteAsset XboxOneButtonsSheet => xboxOneButtonsSheet;
        public KeyboardBindingPathName[] KeyboardBindingPathNames => keyboardBindingPathNames;
        public GamepadPS4BindingPathName[] GamepadPS4BindingPathNames => gamepadPS4BindingPathNames;
        public GamepadXboxOneBindingPathName[] GamepadXboxOneBindingPathNames => gamepadXboxOneBindingPathNames;
    }
}
