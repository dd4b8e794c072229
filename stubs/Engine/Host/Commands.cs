// The host's typed commands (part of the engine stand-in; there is no screen, mouse or keyboard here):
// one command a line, objects named by their path of GameObject names from a root of the loaded scenes
// (inactive ones too). Pointer events reach every enabled component of the target that implements the
// handler, from the target upwards as the engine's event system sends them. RunConsole reads standard
// input on a background thread and runs the commands between frames in real time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// Turns typed lines into actions on the loaded scenes. Execute splits a line into tokens,
        /// where a quoted token keeps its spaces, and picks the command. Through WithPath it then
        /// looks for the longest run of leading tokens that FindPath resolves to an object, so
        /// unquoted paths with spaces still work and the tokens after the path become the argument.
        /// The control commands first check Reach and Disabled, then set the value or send pointer
        /// events up the hierarchy with SendUp, keeping the hovered object and the focused field
        /// between commands. RunConsole takes lines from a reader thread through a queue and,
        /// unlike Execute, treats a lone "wait n" as n seconds of real time during which frames
        /// keep stepping.
        /// </summary>
        private struct Token
        {
            public string Text;
            public int Start;
            public int End;
        }

        private const string CommandList = "show [path], click path, type path text, submit path, pick path index, slide path value, "
            + "toggle path, hover path, leave path, drag path dy [seconds], axis name value [seconds], key KeyCode, call path Method [arg], wait seconds, quit";

        private static GameObject hovered;

        private static TMP_InputField focused;

        /// <summary>Seconds of one frame for `wait` (RunConsole sets it).</summary>
        public static float FrameSeconds { get; set; } = 1f / 30f;

        /// <summary>Runs one typed command and returns the text to print (empty when there is nothing to say).</summary>
        public static string Execute(string line)
        {
            List<Token> t = Tokenize(line ?? "");
            if (t.Count == 0 || t[0].Text.StartsWith("#"))
            {
                return "";
            }
            string command = t[0].Text.ToLowerInvariant();
            List<Token> args = t.Skip(1).ToList();
            try
            {
                switch (command)
                {
                    case "show":
                        return args.Count == 0 ? Show(null) : WithPath(line, args, 0, (go, path, rest) => Show(go));
                    case "click":
                        return WithPath(line, args, 0, (go, path, rest) => Click(go, path));
                    case "type":
                        return WithPath(line, args, -1, (go, path, rest) => TypeText(go, path, rest ?? ""));
                    case "submit":
                        return WithPath(line, args, 0, (go, path, rest) => Submit(go, path));
                    case "pick":
                        return WithPath(line, args, 1, (go, path, rest) => Pick(go, path, int.Parse(rest, CultureInfo.InvariantCulture)));
                    case "slide":
                        return WithPath(line, args, 1, (go, path, rest) => Slide(go, path, float.Parse(rest, CultureInfo.InvariantCulture)));
                    case "toggle":
                        return WithPath(line, args, 0, (go, path, rest) => ToggleAt(go, path));
                    case "hover":
                        return WithPath(line, args, 0, (go, path, rest) => Reach(go, path) ?? MovePointer(go));
                    case "leave":
                        return WithPath(line, args, 0, (go, path, rest) => Leave(go));
                    case "drag":
                        return WithPath(line, args, 1, (go, path, rest) => Drag(go, path, rest));
                    case "axis":
                        return args.Count < 2 ? "Usage: " + CommandList : HoldAxis(args[0].Text, Rest(line, args, 1));
                    case "key":
                        if (args.Count != 1 || !Enum.TryParse(args[0].Text, true, out KeyCode key))
                        {
                            return "Unknown key: " + Rest(line, args, 0);
                        }
                        Input.PressKey(key);
                        return "";
                    case "call":
                        return WithPath(line, args, 1, (go, path, rest) => CallMethod(go, path, rest));
                    case "wait":
                        Run(float.Parse(args.Count == 1 ? args[0].Text : "x", CultureInfo.InvariantCulture), FrameSeconds);
                        return "";
                    case "quit":
                        Quit();
                        return "";
                    default:
                        return "Unknown command: " + t[0].Text + " (" + CommandList + ")";
                }
            }
            catch (FormatException)
            {
                return "Cannot read the arguments of: " + line.Trim();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return "Exception: " + e.Message;
            }
        }

        /// <summary>Reads commands from input (a background thread) and runs them between frames of frameSeconds in real time, until quit or the end of input.</summary>
        public static void RunConsole(TextReader input, TextWriter output, float frameSeconds)
        {
            FrameSeconds = frameSeconds;
            var lines = new BlockingCollection<string>();
            consoleLines = lines;
            var reader = new Thread(() =>
            {
                try
                {
                    string l;
                    while ((l = input.ReadLine()) != null)
                    {
                        lines.Add(l);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    lines.CompleteAdding();
                }
            });
            reader.IsBackground = true;
            reader.Start();
            var clock = Stopwatch.StartNew();
            double nextFrame = 0, waitUntil = 0;
            while (!QuitRequested)
            {
                while (!QuitRequested && clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out string line))
                {
                    List<Token> t = Tokenize(line);
                    if (t.Count == 2 && t[0].Text.ToLowerInvariant() == "wait"
                        && float.TryParse(t[1].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    {
                        waitUntil = clock.Elapsed.TotalSeconds + seconds;
                        continue;
                    }
                    string text = Execute(line);
                    if (text.Length > 0)
                    {
                        output.WriteLine(text);
                        output.Flush();
                    }
                }
                if (QuitRequested)
                {
                    break;
                }
                if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
                {
                    Quit();
                    break;
                }
                Step(frameSeconds);
                nextFrame += frameSeconds;
                double ahead = nextFrame - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
                else if (ahead < -1)
                {
                    nextFrame = clock.Elapsed.TotalSeconds;
                }
            }
            output.Flush();
        }

        // ---------------------------------------------------------------- parsing and paths

        private static List<Token> Tokenize(string line)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                int start = i;
                string text;
                if (line[i] == '"')
                {
                    int close = line.IndexOf('"', i + 1);
                    i = close < 0 ? line.Length : close + 1;
                    text = line.Substring(start + 1, (close < 0 ? line.Length : close) - start - 1);
                }
                else
                {
                    while (i < line.Length && !char.IsWhiteSpace(line[i]))
                    {
                        i++;
                    }
                    text = line.Substring(start, i - start);
                }
                tokens.Add(new Token { Text = text, Start = start, End = i });
            }
            return tokens;
        }

        /// <summary>Tokens from..count as the user wrote them (one quoted token without its quotes).</summary>
        private static string Rest(string line, List<Token> args, int from, int count = -1)
        {
            int to = count < 0 ? args.Count : from + count;
            if (from >= to)
            {
                return null;
            }
            return to - from == 1 ? args[from].Text : line.Substring(args[from].Start, args[to - 1].End - args[from].Start);
        }

        /// <summary>
        /// Finds the object the path names and passes what follows it. rest: 0 = the path is all there is,
        /// 1 = at least one token follows, -1 = anything may follow; the longest path that names an object wins.
        /// </summary>
        private static string WithPath(string line, List<Token> args, int rest, Func<GameObject, string, string, string> action)
        {
            if (args.Count == 0 || (rest == 1 && args.Count < 2))
            {
                return "Usage: " + CommandList;
            }
            int longest = rest == 1 ? args.Count - 1 : args.Count;
            int shortest = rest == 0 ? args.Count : 1;
            for (int n = longest; n >= shortest; n--)
            {
                string path = Rest(line, args, 0, n);
                GameObject go = FindPath(path);
                if (go != null)
                {
                    return action(go, path, Rest(line, args, n));
                }
            }
            return "No object at " + (rest == 0 ? Rest(line, args, 0) : args[0].Text);
        }

        /// <summary>The object at a path of GameObject names from a root of the loaded scenes, inactive ones too.</summary>
        public static GameObject FindPath(string path)
        {
            // Unlike Unity's GameObject.Find, which returns only active objects, an inactive
            // object is found here as well, and the first match in root order, then child order,
            // wins.
            string[] parts = path.Trim().Trim('/').Split('/');
            foreach (GameObject root in Roots())
            {
                GameObject found = Descend(root, parts, 0);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static List<GameObject> Roots()
            => AllGameObjects.Where(g => !Object.IsNull(g) && g.transform.parent == null && g.sceneHandle != null && !g.isAsset).ToList();

        /// <summary>A path part is a name, or name#n for the n-th of the siblings with that name.</summary>
        private static bool Matches(GameObject go, string part)
        {
            int hash = part.LastIndexOf('#');
            if (go.name == part || hash < 0 || part.Substring(0, hash) != go.name)
            {
                return go.name == part;
            }
            Transform p = go.transform.parent;
            int n = p == null ? 1 : p.children.TakeWhile(c => c != go.transform).Count(c => c.name == go.name) + 1;
            return part.Substring(hash + 1) == n.ToString();
        }

        private static GameObject Descend(GameObject go, string[] parts, int i)
        {
            if (!Matches(go, parts[i]))
            {
                return null;
            }
            if (i == parts.Length - 1)
            {
                return go;
            }
            foreach (Transform child in go.transform)
            {
                GameObject found = Descend(child.gameObject, parts, i + 1);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // ---------------------------------------------------------------- show

        private static string Show(GameObject go)
        {
            var sb = new StringBuilder();
            foreach (GameObject root in go == null ? Roots() : new List<GameObject> { go })
            {
                ShowTree(root, 0, sb);
            }
            return sb.ToString().TrimEnd('\n');
        }

        private static void ShowTree(GameObject go, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            if (!go.activeSelf)
            {
                sb.Append(" [inactive]");
            }
            foreach (Component c in go.components)
            {
                switch (c)
                {
                    case Text t:
                        sb.Append(' ').Append(Quote(t.text));
                        break;
                    case TMP_Text t:
                        sb.Append(' ').Append(Quote(t.text));
                        break;
                    case Slider s:
                        sb.Append(" slider=").Append(F(s.value)).Append(" (").Append(F(s.minValue)).Append("..").Append(F(s.maxValue)).Append(')');
                        break;
                    case Scrollbar s:
                        sb.Append(" scrollbar=").Append(F(s.value));
                        break;
                    case Toggle t:
                        sb.Append(t.isOn ? " toggle=on" : " toggle=off");
                        break;
                    case Dropdown d:
                        sb.Append(" dropdown=").Append(d.value).Append(' ').Append(Quote(d.value < d.options.Count ? d.options[d.value].text : ""));
                        break;
                    case TMP_Dropdown d:
                        sb.Append(" dropdown=").Append(d.value).Append(' ').Append(Quote(d.value < d.options.Count ? d.options[d.value].text : ""));
                        break;
                    case InputField f:
                        sb.Append(" input=").Append(Quote(f.text));
                        break;
                    case TMP_InputField f:
                        sb.Append(" input=").Append(Quote(f.text));
                        break;
                    case Image i when i.fillAmount != 1f:
                        sb.Append(" fill=").Append(F(i.fillAmount));
                        break;
                    case CanvasGroup g:
                        sb.Append(" alpha=").Append(F(g.alpha));
                        break;
                    case AudioSource a:
                        sb.Append(AudioState(a));
                        break;
                }
                ShowPicture(c, sb);
                ShowLook(c, sb);
            }
            Selectable selectable = go.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable())
            {
                sb.Append(" [disabled]");
            }
            sb.Append('\n');
            foreach (Transform child in go.transform)
            {
                ShowTree(child.gameObject, depth + 1, sb);
            }
        }

        private static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";

        private static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

        // ---------------------------------------------------------------- pointer and controls

        /// <summary>Why the pointer cannot reach the object (inactive, or a CanvasGroup blocks raycasts), or null.</summary>
        private static string Reach(GameObject go, string path)
        {
            if (!go.activeInHierarchy)
            {
                return path + " is inactive";
            }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                    {
                        continue;
                    }
                    if (!group.blocksRaycasts)
                    {
                        return path + " takes no pointer input (a CanvasGroup has blocksRaycasts off)";
                    }
                    if (group.ignoreParentGroups)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        private static PointerEventData Pointer()
            => new PointerEventData { button = PointerEventData.InputButton.Left, position = Input.mousePosition, pointerEnter = hovered };

        /// <summary>Sends to every enabled component of the object that implements the handler; tells whether there was one.</summary>
        private static bool Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            bool any = false;
            foreach (Component c in go.components.ToList())
            {
                if (c is T handler && !Object.IsNull(c) && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    any = true;
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return any;
        }

        /// <summary>Sends to the first object from the target upwards that has a handler, as the engine's event system does.</summary>
        private static GameObject SendUp<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (Send(t.gameObject, call))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static string Click(GameObject go, string path)
        {
            string unreachable = Reach(go, path);
            if (unreachable != null)
            {
                return unreachable;
            }
            // In the engine, a raycast at the pointer position picks the click target, and the
            // click goes out only when the release lands on the object that took the press. Here
            // the path names the target, so an object covered by another or without a raycast
            // target is still reached, and the click always follows the down and up events.
            PointerEventData data = Pointer();
            string disabled = Disabled(go.GetComponentInParent<Selectable>(), path);
            Focus(go.GetComponent<TMP_InputField>());
            SendUp<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            SendUp<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            GameObject clicked = SendUp<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            if (clicked == null)
            {
                return "Nothing at " + path + " takes a click";
            }
            return disabled ?? "";
        }

        /// <summary>Moves the edit to the field (none when null), as a click or typing does.</summary>
        private static void Focus(TMP_InputField field)
        {
            if (focused != null)
            {
                focused.isFocused = false;
            }
            focused = field;
            if (field != null)
            {
                field.isFocused = true;
            }
        }

        private static string Disabled(Selectable s, string path) => s != null && !s.IsInteractable() ? path + " is disabled" : null;

        private static string TypeText(GameObject go, string path, string text)
        {
            var field = go.GetComponent<InputField>();
            var tmpField = go.GetComponent<TMP_InputField>();
            string refused = Reach(go, path) ?? Disabled((Selectable)field ?? tmpField, path);
            if (field == null && tmpField == null)
            {
                return "No input field at " + path;
            }
            if (refused != null)
            {
                return refused;
            }
            Focus(tmpField);
            // The new text replaces the field's content in one assignment, whereas typing in the
            // engine inserts one character at a time, so value-change listeners see a single
            // change.
            if (field != null)
            {
                field.text = text;
            }
            else
            {
                tmpField.text = text;
            }
            return "";
        }

        private static string Submit(GameObject go, string path)
        {
            var field = go.GetComponent<InputField>();
            var tmpField = go.GetComponent<TMP_InputField>();
            if (field == null && tmpField == null)
            {
                return "No input field at " + path;
            }
            string refused = Reach(go, path) ?? Disabled((Selectable)field ?? tmpField, path);
            if (refused != null)
            {
                return refused;
            }
            if (field != null)
            {
                field.onEndEdit.Invoke(field.text);
            }
            else
            {
                tmpField.isFocused = false;
                tmpField.onSubmit.Invoke(tmpField.text);
                tmpField.onEndEdit.Invoke(tmpField.text);
            }
            return "";
        }

        private static string Pick(GameObject go, string path, int index)
        {
            var dropdown = go.GetComponent<Dropdown>();
            var tmpDropdown = go.GetComponent<TMP_Dropdown>();
            if (dropdown == null && tmpDropdown == null)
            {
                return "No dropdown at " + path;
            }
            string refused = Reach(go, path) ?? Disabled((Selectable)dropdown ?? tmpDropdown, path);
            if (refused != null)
            {
                return refused;
            }
            int count = dropdown != null ? dropdown.options.Count : tmpDropdown.options.Count;
            if (index < 0 || index >= count)
            {
                return "No option " + index + " at " + path + " (" + count + " options)";
            }
            if (dropdown != null)
            {
                dropdown.value = index;
            }
            else
            {
                tmpDropdown.value = index;
            }
            return "";
        }

        private static string Slide(GameObject go, string path, float value)
        {
            var slider = go.GetComponent<Slider>();
            var scrollbar = go.GetComponent<Scrollbar>();
            if (slider == null && scrollbar == null)
            {
                return "No slider at " + path;
            }
            string refused = Reach(go, path) ?? Disabled((Selectable)slider ?? scrollbar, path);
            if (refused != null)
            {
                return refused;
            }
            PointerEventData data = Pointer();
            SendUp<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            // Only pointer down and up bracket the new value here, whereas a real drag in the
            // engine also sends begin-drag, drag and end-drag events and sets the value from the
            // pointer position.
            if (slider != null)
            {
                slider.value = value;
            }
            else
            {
                scrollbar.value = value;
            }
            SendUp<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            return "";
        }

        private static string ToggleAt(GameObject go, string path)
        {
            var toggle = go.GetComponent<Toggle>();
            if (toggle == null)
            {
                return "No toggle at " + path;
            }
            return Disabled(toggle, path) ?? Click(go, path);
        }

        /// <summary>Moves the pointer onto the target: exits from the old object up to the common parent, then enters the new ones, as the engine does.</summary>
        private static string MovePointer(GameObject target)
        {
            GameObject old = !Object.IsNull(hovered) && AllGameObjects.Contains(hovered) ? hovered : null;
            if (old == target)
            {
                return "";
            }
            PointerEventData data = Pointer();
            Transform common = null;
            for (Transform t = old?.transform; t != null && target != null && common == null; t = t.parent)
            {
                if (target.transform.IsChildOf(t))
                {
                    common = t;
                }
            }
            for (Transform t = old?.transform; t != null && t != common; t = t.parent)
            {
                Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
            }
            hovered = target;
            data.pointerEnter = target;
            for (Transform t = target?.transform; t != null && t != common; t = t.parent)
            {
                Send<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            }
            return "";
        }

        private static string Leave(GameObject go)
        {
            if (!Object.IsNull(hovered) && hovered.transform.IsChildOf(go.transform))
            {
                return MovePointer(go.transform.parent?.gameObject);
            }
            PointerEventData data = Pointer();
            Send<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            return "";
        }

        // ---------------------------------------------------------------- call

        /// <summary>Calls the method (public or private) on every behaviour of the object that has it, as SendMessage does.</summary>
        private static string CallMethod(GameObject go, string path, string rest)
        {
            // Unlike Unity's SendMessage, which passes its argument object as given and by default
            // logs an error when no component has the method, the argument here is text converted
            // to the parameter's type, and a missing method is reported in the returned text.
            int space = rest.IndexOf(' ');
            string method = space < 0 ? rest : rest.Substring(0, space);
            string arg = space < 0 ? null : rest.Substring(space + 1).Trim();
            if (arg != null && arg.Length > 1 && arg[0] == '"' && arg[arg.Length - 1] == '"')
            {
                arg = arg.Substring(1, arg.Length - 2);
            }
            int parameters = arg == null ? 0 : 1;
            var results = new List<string>();
            bool found = false;
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour) || Object.IsNull(c))
                {
                    continue;
                }
                MethodInfo m = null;
                for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == parameters);
                }
                if (m == null)
                {
                    continue;
                }
                found = true;
                object[] args = parameters == 0 ? Array.Empty<object>() : new[] { Argument(arg, m.GetParameters()[0].ParameterType) };
                try
                {
                    object result = m.Invoke(c, args);
                    if (m.ReturnType != typeof(void) && result != null)
                    {
                        results.Add(result.ToString());
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                    results.Add("Exception: " + (e.InnerException ?? e).Message);
                }
            }
            if (!found)
            {
                return "No method " + method + " with " + parameters + " parameter" + (parameters == 1 ? "" : "s") + " on " + path;
            }
            return string.Join("\n", results);
        }

        /// <summary>The typed argument as the parameter takes it: a number, bool, enum, string or the object at a path.</summary>
        private static object Argument(string arg, Type type)
        {
            try
            {
                return ArgumentOf(arg, type);
            }
            catch (Exception e) when (e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
                throw new FormatException(e.Message);
            }
        }

        private static object ArgumentOf(string arg, Type type)
        {
            if (type == typeof(string))
            {
                return arg;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, arg, true);
            }
            if (type == typeof(GameObject))
            {
                return FindPath(arg) ?? throw new FormatException();
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return FindPath(arg)?.GetComponent(type) ?? throw new FormatException();
            }
            return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }
    }
}
