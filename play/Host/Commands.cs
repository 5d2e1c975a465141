// Host: the typed commands (one a line) that drive the game, and the text view of the screen.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Turns one typed line into simulated input or a text report. Run picks a handler by the first
    /// word, and every handler writes its result through EngineHost.Log, so the log shows each
    /// echoed command followed by what it produced.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// The invariant culture makes numbers read and print with a dot on any machine, so "0.5"
        /// always means one half.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static void Print(string text) => EngineHost.Log(text);

        /// <summary>Runs one command line; false when the program should end (quit, or the game quit).</summary>
        public static bool Run(string line)
        {
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs
            // of blanks, so "  press   Jump " gives the two words "press" and "Jump".
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # do nothing and return true, so
            // a script can carry notes and keeps running.
            if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
            // The echo joins the words with single spaces, so the log shows the command in a
            // normalized form just before its output.
            Print("> " + string.Join(" ", parts));
            try
            {
                // Only the command word is case-insensitive; action and object names in the
                // arguments are matched exactly as typed.
                switch (parts[0].ToLowerInvariant())
                {
                    case "wait": Wait(F(parts[1])); break;
                    case "press": WithAction(parts[1], a => a.SimulatePress()); break;
                    case "release": WithAction(parts[1], a => a.SimulateRelease()); break;
                    // The seconds are parsed only after the press, then frames run with the action
                    // held, then it is released; e.g. "hold Sprint 2" keeps Sprint down for two
                    // seconds of frames.
                    case "hold":
                        WithAction(parts[1], a => a.SimulatePress());
                        Wait(F(parts[2]));
                        WithAction(parts[1], a => a.SimulateRelease());
                        break;
                    case "set":
                        // Four words give a Vector2 ("set Move 1 0"), three give a float ("set
                        // Sprint 1"); boxing to object lets one lambda hand either to SetValue.
                        WithAction(parts[1], a => a.SetValue(parts.Length > 3 ? (object)new Vector2(F(parts[2]), F(parts[3])) : F(parts[2])));
                        break;
                    // The optional third word is the value for a toggle, slider, scrollbar or
                    // dropdown; without it null is passed.
                    case "click": Click(parts[1], parts.Length > 2 ? parts[2] : null); break;
                    // The null-conditional chain prints "no scene" when no scene setup is current,
                    // otherwise the scene's own report of where it aimed.
                    case "aim": Print((Scenes.Current?.Aim(parts[1])) ?? "no scene"); break;
                    case "screen": Print(Screen()); break;
                    case "scene": Print("scene " + SceneManager.GetActiveScene().buildIndex); break;
                    case "files": Print(Files()); break;
                    // Returns false at once, before the QuitRequested check below.
                    case "quit": return false;
                    default: Print("unknown command: " + parts[0]); break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A command with too few words reads past the end of parts and lands here, so the
                // program reports it and goes on.
                Print("missing argument: " + line);
            }
            catch (FormatException)
            {
                // Raised by float.Parse or int.Parse when an argument is not a number in invariant
                // format.
                Print("bad number: " + line);
            }
            catch (Exception e)
            {
                Debug.LogException(e); // a throwing handler is logged, as the engine does, and the program goes on
            }
            // The program continues unless a frame run by this command made the game ask to quit.
            return !EngineHost.QuitRequested;
        }

        /// <summary>
        /// Throws FormatException on non-numeric text, which Run reports as a bad number.
        /// </summary>
        private static float F(string s) => float.Parse(s, Inv);

        /// <summary>Runs frames for that many seconds; stops after the frame in which the game quits.</summary>
        public static void Wait(float seconds) => EngineHost.RunUntil(() => EngineHost.QuitRequested, seconds);

        /// <summary>
        /// Only actions found by name and currently enabled receive simulated input; an unknown
        /// name prints every known action name to help correct the typo.
        /// </summary>
        private static void WithAction(string name, Action<InputAction> act)
        {
            var action = Inputs.Find(name);
            if (action == null) Print("no action " + name + " (actions: " + string.Join(", ", Inputs.Names) + ")");
            else if (!action.enabled) Print("action " + name + " is disabled");
            else act(action);
        }

        /// <summary>
        /// Clicks the button of the active object called name, or sets its toggle (on/off, or flips it),
        /// slider, scrollbar or dropdown (index or option text) to value; other clickables get a pointer click.
        /// </summary>
        public static void Click(string name, string value = null)
        {
            // Matching is exact and case-sensitive, and several objects may share a name.
            var named = EngineHost.SceneObjects().Where(o => o.name == name).ToList();
            // One with a Selectable or a pointer-click handler is preferred over the first match,
            // so a text object named like its button does not take the click.
            var go = named.FirstOrDefault(o => o.GetComponent<Selectable>() != null || o.GetComponent<IPointerClickHandler>() != null)
                     ?? named.FirstOrDefault();
            if (go == null)
            {
                Print("no active object " + name);
                return;
            }
            var selectable = go.GetComponent<Selectable>();
            // A Selectable that is not interactable is left untouched and reported, as a real
            // click on it would do nothing.
            if (selectable != null && !selectable.interactable)
            {
                Print(name + " is not interactable");
                return;
            }
            // Selecting the object first gives it the focus a real click would, so the screen
            // view's "selected" shows it afterwards.
            if (selectable != null && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(go);
            // A Button wins over any other component. For a Toggle, no value flips it, "on", "1"
            // or "true" turns it on, and any other word turns it off.
            if (go.GetComponent<Button>() is Button b) b.Press();
            else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = value == null ? !t.isOn : value == "on" || value == "1" || value == "true";
            else if (go.GetComponent<Slider>() is Slider s) s.value = F(value);
            else if (go.GetComponent<Scrollbar>() is Scrollbar sb) sb.value = F(value);
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d)
            {
                // Option texts are tried first; only when none matches is the value read as an
                // index, so "2" picks the option labelled "2" if there is one, else index 2.
                int i = d.options.FindIndex(o => o.text == value);
                d.value = i >= 0 ? i : int.Parse(value, Inv);
            }
            else if (go.GetComponents<IPointerClickHandler>().Length > 0)
                foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(EventSystem.current));
            else Print(name + " has nothing to click");
        }

        /// <summary>The files in the data folder (saves, PlayerPrefs) with their sizes.</summary>
        public static string Files()
        {
            // A data folder that does not exist yields an empty list rather than an error.
            var dir = new System.IO.DirectoryInfo(EngineHost.DataDir);
            // Files are sorted by name so the listing is the same from run to run; sizes are in
            // bytes.
            var files = dir.Exists ? dir.GetFiles().OrderBy(f => f.Name).Select(f => f.Name + " " + f.Length + " B") : Enumerable.Empty<string>();
            return "files in " + dir.FullName + ": " + string.Join(", ", files);
        }

        /// <summary>What the screen shows: the active UI objects as a tree with their texts and values.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            // No locale may be selected yet, in which case the language shows as "-".
            var locale = LocalizationSettings.SelectedLocale;
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // The header line gathers scene index, language, focused object, window size and mode,
            // vSync and target frame rate.
            sb.Append("scene ").Append(SceneManager.GetActiveScene().buildIndex)
              .Append(" | language ").Append(locale != null ? locale.Identifier.Code : "-")
              .Append(" | selected ").Append(selected != null ? selected.name : "-")
              .Append(" | window ").Append(UnityEngine.Screen.width).Append('x').Append(UnityEngine.Screen.height)
              .Append(UnityEngine.Screen.fullScreen ? " fullscreen" : " windowed")
              .Append(" | vSync ").Append(QualitySettings.vSyncCount)
              .Append(" | target fps ").Append(Application.targetFrameRate);
            // Lists the names of every AudioSource now playing; the part is left out when none
            // plays.
            var playing = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.name).ToArray();
            if (playing.Length > 0) sb.Append(" | playing ").Append(string.Join(", ", playing));
            // Only active roots with a RectTransform, that is UI canvases, are walked, so 3D
            // objects stay out of the tree.
            foreach (var root in EngineHost.RootObjects())
                if (root.activeInHierarchy && root.transform is RectTransform) Describe(root, 0, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Writes one line per object, indented two spaces per level, then recurses into the
        /// children; an object inactive itself hides its whole subtree.
        /// </summary>
        private static void Describe(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            sb.Append('\n').Append(' ', depth * 2);
            // Brackets mark objects with a Button or a pointer-click handler, the ones click can
            // act on.
            if (go.GetComponent<Button>() != null || go.GetComponent<IPointerClickHandler>() != null) sb.Append('[').Append(go.name).Append(']');
            else sb.Append(go.name);
            if (go.GetComponent<TMP_Text>() is TMP_Text t) sb.Append(": \"").Append(t.text).Append('"');
            if (go.GetComponent<Toggle>() is Toggle tg) sb.Append(": ").Append(tg.isOn ? "on" : "off");
            // "0.###" prints at most three decimals without trailing zeros: 0.5 shows as 0.5, 1 as
            // 1, 0.12345 as 0.123.
            if (go.GetComponent<Slider>() is Slider s) sb.Append(": ").Append(s.value.ToString("0.###", Inv));
            if (go.GetComponent<Scrollbar>() is Scrollbar sc) sb.Append(": ").Append(sc.value.ToString("0.###", Inv));
            if (go.GetComponent<ScrollRect>() is ScrollRect sr) sb.Append(" (scroll ").Append(sr.verticalNormalizedPosition.ToString("0.###", Inv)).Append(')');
            // The index is checked against the option count, so an out-of-range value prints only
            // its number.
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d)
                sb.Append(": ").Append(d.value).Append(d.value < d.options.Count ? " \"" + d.options[d.value].text + "\"" : "");
            // The sprite name in angle brackets tells which image an object shows.
            if (go.GetComponent<Image>() is Image i && i.sprite != null) sb.Append(" <").Append(i.sprite.name).Append('>');
            for (int c = 0; c < go.transform.childCount; c++) Describe(go.transform.GetChild(c).gameObject, depth + 1, sb);
        }
    }
}
