// The start: does the engine's part for the game in src/ (loads its scenes, runs the frame loop, feeds input).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        Scenes.Start();
        string line;
        while ((line = Console.ReadLine()) != null && Run(line))
        {
        }
    }

    public static bool Run(string line)
    {
        string[] parts = line.Trim().Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : null;
        switch (parts[0])
        {
            case "wait":
                PlayerLoop.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg));
                PlayerLoop.Frame();
                PlayerLoop.Frame();
                break;
            case "click":
                var target = Find(arg);
                Input.mousePosition = target.transform.position + new Vector3(Screen.width / 2f, Screen.height / 2f);
                EventTrigger.Click(target);
                PlayerLoop.Frame();
                break;
            case "call":
                Call(arg);
                PlayerLoop.Frame();
                break;
            case "texts":
                foreach (var text in Active<UnityEngine.UI.Text>())
                    Console.WriteLine(text.name + ": " + text.text);
                break;
            case "buttons":
                foreach (var button in Active<UIButton>().Where(b => b.interactable))
                    Console.WriteLine(button.name);
                break;
            case "quit":
                return false;
            case "":
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        return true;
    }

    static T[] Active<T>() where T : Component
    {
        return GameObject.AllLive().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
    }

    static GameObject Find(string name)
    {
        var all = GameObject.AllLive().Where(g => g.name == name).ToList();
        if (all.Count == 0)
            all = GameObject.AllLive().Where(g => g.activeInHierarchy && g.GetComponent<UIButton>() && g.GetComponentInChildren<UnityEngine.UI.Text>()?.text == name).ToList();
        var found = all.FirstOrDefault(g => g.activeInHierarchy) ?? all.FirstOrDefault();
        if (found == null)
            throw new ArgumentException("no object named " + name);
        return found;
    }

    public static void Call(string arg)
    {
        string[] parts = arg.Split(' ', 2);
        int dot = parts[0].LastIndexOf('.');
        string methodName = parts[0].Substring(dot + 1);
        foreach (var component in Find(parts[0].Substring(0, dot)).GetComponents<Component>())
        {
            MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= (parts.Length > 1 ? 1 : 0) + m.GetParameters().Count(p => p.IsOptional));
            if (method == null)
                continue;
            var parameters = method.GetParameters();
            object[] values = parameters.Select((p, i) => i == 0 && parts.Length > 1
                ? Convert.ChangeType(parts[1], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)
                : p.DefaultValue).ToArray();
            method.Invoke(component, values);
            return;
        }
        throw new ArgumentException("no method " + arg);
    }
}
