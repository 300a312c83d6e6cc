// The start: does the engine's part for the game in src/ (loads its scenes, runs the frame loop, feeds input).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    /// <summary>
    /// Registers the scene builders, loads the first scene, then takes one command per input line
    /// until input ends or Run returns false after the game has quit. A command that throws
    /// ArgumentException, or a subclass such as ArgumentNullException for a missing argument, is
    /// printed and the loop goes on; any other exception leaves the loop and Main.
    /// </summary>
    public static void Main(string[] args)
    {
        Scenes.Register();
        Scenes.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!Run(line))
                    break;
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
            }
        }
        // Reached both when input ends and when Run reports that the game has quit.
        Application.Quit();
    }

    public static bool Run(string line)
    {
        // Split(' ', 2) cuts only at the first space, so "click Start game" gives the verb "click"
        // and "Start game" as one argument; a line of spaces trims to "" and falls into the empty
        // case.
        string[] parts = line.Trim().Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : null;
        switch (parts[0])
        {
            case "wait":
                // Parsed with the invariant culture, so "0.5" reads the same in any locale; text
                // that is no number throws FormatException, which Main does not catch.
                PlayerLoop.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "key":
                // Enum.Parse takes the KeyCode name as written, such as "Space"; an unknown name
                // throws ArgumentException, which Main prints.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg));
                PlayerLoop.Frame();
                PlayerLoop.Frame();
                break;
            case "click":
                // Find throws for an unknown name, while an object whose Graphic ignores raycasts
                // is only reported. The mouse is put on the object before the click, so handlers
                // that read the pointer position see it over the target.
                var target = Find(arg);
                if (!CatchesPointer(target))
                    break;
                MoveMouse(target.transform.position);
                EventTrigger.Click(target);
                PlayerLoop.Frame();
                break;
            case "press":
                // pressed carries the object from press to every later move and release; it is
                // cleared when the target does not catch the pointer, so later moves and the
                // release do not go to the refused object.
                pressed = Find(arg);
                if (!CatchesPointer(pressed))
                {
                    pressed = null;
                    break;
                }
                // The pointer moves and a frame runs before Mouse0 goes down; then PointerDown,
                // with the OnMouseDown message name, and BeginDrag reach the object in that order.
                MoveMouse(pressed.transform.position);
                PlayerLoop.Frame();
                Input.PressKey(KeyCode.Mouse0, true);
                EventTrigger.Pointer(pressed, EventTriggerType.PointerDown, "OnMouseDown");
                EventTrigger.Send(pressed, EventTriggerType.BeginDrag);
                break;
            case "move":
                // The argument is read as two numbers in scene coordinates, or else as an object
                // name whose position is the end point; from turns the current mouse position back
                // into scene coordinates by taking off Centre.
                string[] xy = (arg ?? "").Split(' ');
                float x, y;
                Vector3 from = Input.mousePosition - Centre, to = xy.Length == 2 && Number(xy[0], out x) && Number(xy[1], out y)
                    ? new Vector3(x, y) : Find(arg).transform.position;
                // Ten equal steps, each followed by a frame and a Drag sent to pressed; i / 10f is
                // exactly 1 on the last step, so the pointer ends on the target. From (0, 0) to
                // (100, -50) the steps land on (10, -5), (20, -10) and so on.
                for (int i = 1; i <= 10; i++)
                {
                    MoveMouse(Vector3.Lerp(from, to, i / 10f));
                    PlayerLoop.Frame();
                    EventTrigger.Send(pressed, EventTriggerType.Drag);
                }
                break;
            case "release":
                // Mouse0 goes up, and PointerUp and EndDrag reach the pressed object before
                // pressed is cleared; one frame runs after.
                Input.ReleaseKey(KeyCode.Mouse0);
                EventTrigger.Pointer(pressed, EventTriggerType.PointerUp, "OnMouseUp");
                EventTrigger.Send(pressed, EventTriggerType.EndDrag);
                pressed = null;
                PlayerLoop.Frame();
                break;
            case "call":
                // A bare "call" throws ArgumentException, which Main prints; one frame runs after
                // a call that succeeds.
                Call(arg ?? throw new ArgumentException("no method "));
                PlayerLoop.Frame();
                break;
            case "texts":
                // Only enabled Text components on active objects are listed, each followed by its
                // colour where Tint finds one.
                foreach (var text in Active<UnityEngine.UI.Text>().Where(t => t.enabled))
                    Console.WriteLine(text.name + ": " + text.text + Tint(text.color));
                break;
            case "images":
                foreach (var image in Active<UnityEngine.UI.Image>().Where(i => i.enabled))
                    Console.WriteLine(image.name + ": " + Shown(image));
                break;
            case "buttons":
                // Only interactable buttons are listed, by object name.
                foreach (var button in Active<UIButton>().Where(b => b.interactable))
                    Console.WriteLine(button.name);
                break;
            case "quit":
                Application.Quit();
                break;
            case "":
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        // Main stops reading commands once this is false.
        return !PlayerLoop.hasQuit;
    }

    /// <summary>
    /// The object under a held mouse button; static so it spans the separate press, move and
    /// release commands, and null when nothing is held.
    /// </summary>
    static GameObject pressed;
    /// <summary>
    /// Scene coordinates have their origin at the screen's centre; MoveMouse adds Centre and "move"
    /// subtracts it. On an 800 by 600 screen Centre is (400, 300), so scene point (0, 0) puts the
    /// mouse at (400, 300). The screen size is read once, when the class is first used.
    /// </summary>
    static readonly Vector3 Centre = new Vector3(Screen.width / 2f, Screen.height / 2f);

    /// <summary>
    /// NumberStyles.Float with the invariant culture accepts a sign, a decimal point and an
    /// exponent, as in "-12.5" or "1e2", but no thousands separator.
    /// </summary>
    static bool Number(string text, out float value)
    {
        return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    // What an image shows: its sprite, where, and what differs from the plain default.
    static string Shown(UnityEngine.UI.Image image)
    {
        Transform at = image.transform;
        // The position is the transform's world position, each part to two decimals; the sprite
        // part is left out when there is no sprite. An image with sprite "lamp" at (12.5, 0),
        // unrotated, unscaled and white reads "sprite lamp at 12.5 0".
        string shown = (image.sprite != null ? "sprite " + image.sprite.name + " " : "") + "at " + N(at.position.x) + " " + N(at.position.y);
        // Angle, scale, fill and material are added only when they differ from 0, 1, 1 and the
        // default UI material, so a plain image stays short.
        if (at.eulerAngles.z != 0)
            shown += " angle " + N(at.eulerAngles.z);
        if (at.lossyScale.x != 1 || at.lossyScale.y != 1)
            shown += " scale " + N(at.lossyScale.x) + " " + N(at.lossyScale.y);
        shown += Tint(image.color);
        if (image.fillAmount != 1)
            shown += " fill " + N(image.fillAmount);
        if (image.material != UnityEngine.UI.Graphic.defaultGraphicMaterial)
        {
            shown += " material " + image.material.name;
            // Every float property of a non-default material is listed by name with its value.
            foreach (string property in image.material.GetPropertyNames(MaterialPropertyType.Float))
                shown += " " + property + " " + N(image.material.GetFloat(property));
        }
        var toggle = image.GetComponent<UIToggle>();
        // Unity's bool conversion makes a missing toggle false, so on or off is added only to
        // images that carry a UIToggle.
        return toggle ? shown + (toggle.IsOn ? " on" : " off") : shown;
    }

    // A colour where it is not plain white: its red, green and blue, and its alpha where not 1.
    static string Tint(Color color)
    {
        string shown = "";
        // Each part starts with a space so it can be appended straight after other text. Color(1,
        // 0, 0, 0.5) gives " colour 1 0 0 alpha 0.5"; opaque white gives "".
        if (color.r != 1 || color.g != 1 || color.b != 1)
            shown += " colour " + N(color.r) + " " + N(color.g) + " " + N(color.b);
        if (color.a != 1)
            shown += " alpha " + N(color.a);
        return shown;
    }

    // A number rounded to hundredths, zero without a sign.
    static string N(float value)
    {
        // Math.Round sends a midway value to its even neighbour. -0.001 rounds to negative zero,
        // which compares equal to 0, so the literal 0 is printed and never "-0".
        float rounded = (float)Math.Round(value, 2);
        return (rounded == 0 ? 0 : rounded).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    // As the engine's raycaster, the pointer passes by an image that catches no raycasts; the host says so.
    static bool CatchesPointer(GameObject target)
    {
        var graphic = target.GetComponent<UnityEngine.UI.Graphic>();
        // An object with no Graphic at all counts as catching the pointer.
        if (graphic == null || graphic.raycastTarget)
            return true;
        Console.WriteLine(target.name + " does not catch the pointer");
        return false;
    }

    static void MoveMouse(Vector3 scenePoint)
    {
        Input.mousePosition = scenePoint + Centre;
    }

    static T[] Active<T>() where T : Component
    {
        // activeInHierarchy drops objects under an inactive parent as well as inactive ones; the
        // order is that of GameObject.AllLive.
        return GameObject.AllLive().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
    }

    // A name, a button's label, or either with #N for the Nth active one of several.
    static GameObject Find(string name)
    {
        if (name == null)
            throw new ArgumentException("no object named ");
        // hash > 0 keeps a name that starts with '#' literal, and text after the last '#' that is
        // no integer leaves the whole string a plain name. "OK#2" with three active buttons
        // labelled OK picks the second in AllLive order; "OK#0" or "OK#4" throws.
        int hash = name.LastIndexOf('#'), place;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out place))
        {
            var active = GameObject.AllLive().Where(g => g.activeInHierarchy && Named(g, name.Substring(0, hash))).ToList();
            if (place < 1 || place > active.Count)
                throw new ArgumentException("no object named " + name);
            return active[place - 1];
        }
        // An exact object name wins over button labels, and an inactive object of that name is
        // still found when no active one has it; labels are searched only among active objects,
        // and only when no object at all has the name.
        var all = GameObject.AllLive().Where(g => g.name == name).ToList();
        if (all.Count == 0)
            all = GameObject.AllLive().Where(g => g.activeInHierarchy && Named(g, name)).ToList();
        var found = all.FirstOrDefault(g => g.activeInHierarchy) ?? all.FirstOrDefault();
        if (found == null)
            throw new ArgumentException("no object named " + name);
        return found;
    }

    static bool Named(GameObject g, string name)
    {
        // A button matches when any Text on it or under it shows exactly the name.
        return g.name == name || g.GetComponent<UIButton>() && g.GetComponentsInChildren<UnityEngine.UI.Text>().Any(t => t.text == name);
    }

    /// <summary>
    /// Takes "object.Method" or "object.Method argument"; the object name is everything before the
    /// last dot, so names holding dots still resolve, and text with no dot throws
    /// ArgumentOutOfRangeException, an ArgumentException that Main prints.
    /// </summary>
    public static void Call(string arg)
    {
        string[] parts = arg.Split(' ', 2);
        int dot = parts[0].LastIndexOf('.');
        string methodName = parts[0].Substring(dot + 1);
        // Everything after the first space is one argument, so at most one parameter is ever
        // given: "counter.Add 3" gives "3".
        int given = parts.Length > 1 ? 1 : 0;
        foreach (var component in Find(parts[0].Substring(0, dot)).GetComponents<Component>())
        {
            // GetMethods returns public methods, static and inherited ones included; components
            // and overloads are tried in order, and the first that fits is invoked.
            foreach (var method in component.GetType().GetMethods().Where(m => m.Name == methodName))
            {
                var parameters = method.GetParameters();
                // A method fits when it has at least as many parameters as are given and every
                // parameter after those is optional; those take their declared defaults. Show(bool
                // fast = false) fits both "x.Show" and "x.Show true".
                if (parameters.Length < given || parameters.Skip(given).Any(p => !p.IsOptional))
                    continue;
                object[] values = parameters.Select(p => p.DefaultValue).ToArray();
                // A text that cannot become the first parameter's type gives null, and the next
                // overload is tried instead.
                if (given == 1 && (values[0] = Argument(parts[1], parameters[0].ParameterType)) == null)
                    continue;
                method.Invoke(component, values);
                return;
            }
        }
        // Reached only when no component of the object has a fitting public method.
        throw new ArgumentException("no method " + arg);
    }

    // A number, word or flag as it reads; an asset by its Resources path.
    static object Argument(string text, Type type)
    {
        // Asset parameters are loaded from Resources with the text as the path; a missing asset
        // gives null, so Call skips that overload.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            return Resources.Load(text, type);
        try
        {
            // The invariant culture makes "1.5" convert the same in any locale, and "true" becomes
            // a bool; a cast or format failure returns null instead of throwing.
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is InvalidCastException || e is FormatException)
        {
            return null;
        }
    }
}
