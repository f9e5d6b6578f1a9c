// The stand-in for keyboard, mouse and screen: typed lines that press keys, move the mouse (screen
// pixels), click buttons, type into fields (or set a slider's value or a dropdown's option number),
// set a script's field as the inspector does, let frames pass and print what is on the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Commands
    {
        public const string Help =
            "press KEY | hold KEY | release KEY | mouse X Y | click NAME-OR-LABEL | type FIELD TEXT-OR-VALUE | set OBJECT FIELD VALUE | wait FRAMES | show | quit";

        /// <summary>Lets one frame pass (the program paces it to real time).</summary>
        public static Action Frame = EngineLoop.Frame;

        /// <summary>Carries out one typed line; false once the line asks to quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (verb)
                {
                    case "": return true;
                    case "quit": return false;
                    case "press": Input.Press(Key(rest)); break;
                    case "hold": Input.Hold(Key(rest)); break;
                    case "release": Input.Release(Key(rest)); break;
                    case "mouse":
                        var xy = rest.Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                        Input.mousePosition = new Vector3(xy[0], xy[1]);
                        break;
                    case "wait": for (int i = rest == "" ? 1 : int.Parse(rest); i > 0; i--) Frame(); break;
                    case "click": Click(rest, output); break;
                    case "type": Type(rest, output); break;
                    case "set": Set(rest, output); break;
                    case "show": Show(output); break;
                    default: output.WriteLine("unknown command: " + line + " (" + Help + ")"); break;
                }
            }
            catch (Exception e)
            {
                // What the clicked or typed-into object's code throws is logged, as Unity's event system does.
                Debug.LogException(e is System.Reflection.TargetInvocationException ? e.InnerException : e);
            }
            return true;
        }

        static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        static string Label(Component c)
        {
            var text = c.GetComponentInChildren<Text>();
            return text == null ? null : text.text;
        }

        // By its object's name or its label; "ROOT/LABEL" picks the one under that root object, e.g.
        // "UI 1/Connect Client" on the second screen.
        static bool Matches(Component c, string target)
        {
            return c.name == target || Label(c) == target || c.transform.root.name + "/" + Label(c) == target;
        }

        static void Click(string target, TextWriter output)
        {
            var button = UnityEngine.Object.FindObjectsOfType<Button>()
                .FirstOrDefault(b => Matches(b, target));
            if (button != null)
            {
                if (button.IsInteractable()) button.onClick.Invoke();
                else output.WriteLine("not interactable: " + target);
                return;
            }
            var toggle = UnityEngine.Object.FindObjectsOfType<Toggle>()
                .FirstOrDefault(t => Matches(t, target));
            if (toggle != null && toggle.IsInteractable()) toggle.isOn = !toggle.isOn;
            else output.WriteLine("no button: " + target);
        }

        static void Type(string rest, TextWriter output)
        {
            var parts = rest.Split(new[] { ' ' }, 2);
            string text = parts.Length > 1 ? parts[1] : "";
            var field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == parts[0]);
            var slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(f => f.name == parts[0]);
            var dropdown = UnityEngine.Object.FindObjectsOfType<Dropdown>().FirstOrDefault(f => f.name == parts[0]);
            if (field != null)
            {
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            }
            else if (slider != null) slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            else if (dropdown != null) dropdown.value = int.Parse(text);
            else output.WriteLine("no field: " + parts[0]);
        }

        // The inspector's stand-in: a serialized field (public or [SerializeField]) of a script on the
        // active object of that name; a bool, a number, or a Vector3 as three numbers.
        static void Set(string rest, TextWriter output)
        {
            var parts = rest.Split(' ');
            var go = GameObject.Find(parts[0]);
            var script = go == null || parts.Length < 3 ? null : go.GetComponents<MonoBehaviour>().FirstOrDefault(c => Serialized(c, parts[1]) != null);
            if (script == null)
            {
                output.WriteLine("no field: " + rest);
                return;
            }
            var field = Serialized(script, parts[1]);
            var numbers = field.FieldType == typeof(bool) ? null : parts.Skip(2).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            field.SetValue(script, field.FieldType == typeof(bool) ? bool.Parse(parts[2])
                : field.FieldType == typeof(Vector3) ? new Vector3(numbers[0], numbers[1], numbers[2])
                : Convert.ChangeType(numbers[0], field.FieldType, CultureInfo.InvariantCulture));
        }

        static FieldInfo Serialized(MonoBehaviour script, string name)
        {
            var field = script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field != null && Placeholders.Serialized(field) ? field : null;
        }

        static void Show(TextWriter output)
        {
            foreach (var root in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
                Show(root.transform, 0, output);
        }

        static void Show(Transform t, int depth, TextWriter output)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var text = t.GetComponent<Text>();
            var field = t.GetComponent<InputField>();
            var slider = t.GetComponent<Slider>();
            var toggle = t.GetComponent<Toggle>();
            var dropdown = t.GetComponent<Dropdown>();
            output.WriteLine(new string(' ', depth * 2) + t.name + (text != null ? ": \"" + text.text + "\"" : "")
                + (field != null ? " [\"" + field.text + "\"]" : "") + (slider != null ? " [" + slider.value + "]" : "")
                + (toggle != null ? (toggle.isOn ? " [x]" : " [ ]") : "")
                + (dropdown != null && dropdown.options.Count > 0 ? " [" + dropdown.value + ": " + dropdown.options[dropdown.value].text + "]" : "") + (t is RectTransform ? "" : " at " + t.position));
            foreach (Transform child in t)
                Show(child, depth + 1, output);
        }
    }
}
