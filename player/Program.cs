/*
 * Runs the game as a text player driven by standard input. It registers the scene builders and
 * loads level 0, then handles one command a line, in order, until quit, the end of the input or
 * Host.quitting. wait runs frames in real time. touch, tilt and key set Input values that scripts
 * read in later frames, and look prints the active objects. Any other line names an object, a
 * method and its arguments, which are called by reflection. A failing command prints a message and
 * the loop goes on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start: does the host's part. Builds the startup scene, then reads commands from standard input, one a line,
/// until quit, Application.Quit or the end of the input. Nothing runs between commands.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.register();
        Host.load(0);
        string line;
        // quitting is tested before the read, so an Application.Quit during a wait ends the loop
        // without blocking for another line; a line of " quit " with spaces also ends it.
        while (!Host.quitting && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Runs of spaces give no empty words; a blank line gives no words at all, so
            // FirstOrDefault is null and nothing runs.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null: break;
                    case "wait": Host.runFor(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "touch": Input.touchCount = int.Parse(words[1]); break;
                    case "tilt": Input.deviceOrientation = Enum.Parse<DeviceOrientation>(words[1]); break;
                    // Host clears keyDown at the end of each frame, so the key is seen only in the
                    // first frame of the next wait.
                    case "key": Input.keyDown = Enum.Parse<KeyCode>(words[1]); break;
                    case "look": look(); break;
                    default: tap(words[0], words[1], words.Skip(2).ToArray()); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Can't run \"" + line + "\": " + e.Message);
            }
        }
    }

    /// <summary>
    /// What a tap on a button does: calls the method on the components of the active object.
    /// </summary>
    static void tap(string objectName, string methodName, string[] args)
    {
        GameObject target = GameObject.Find(objectName);
        if (!target)
        {
            Console.WriteLine("No active object " + objectName);
            return;
        }
        bool found = false;
        foreach (Component component in Host.components(target))
        {
            foreach (MethodInfo method in component.GetType().GetMethods(Host.anyMethod))
            {
                ParameterInfo[] parameters = method.GetParameters();
                // Matches by name and argument count only, and calls every match on every
                // component, not just the first one found.
                if (method.Name == methodName && parameters.Length == args.Length)
                {
                    found = true;
                    // The arguments are converted before Host.invoke is called, so a bad number
                    // throws up to Main; an exception inside the called method is printed by
                    // Host.invoke instead.
                    Host.invoke(component, method, parameters.Select((p, i) => convert(args[i], p.ParameterType)).ToArray());
                }
            }
        }
        if (!found)
        {
            Console.WriteLine("No method " + methodName + " with " + args.Length + " arguments on " + objectName);
        }
    }

    static object convert(string text, Type type)
    {
        // Strings, numbers and bools convert with the invariant culture, so "3" gives 3 for an int
        // parameter; any other parameter type gets null.
        return typeof(IConvertible).IsAssignableFrom(type) ? Convert.ChangeType(text, type, CultureInfo.InvariantCulture) : null;
    }

    /// <summary>
    /// What the screen shows: the orientation, then each active object by path.
    /// </summary>
    static void look()
    {
        Console.WriteLine("screen " + Screen.orientation);
        foreach (GameObject root in Host.roots)
        {
            show(root, root.name);
        }
    }

    static void show(GameObject gameObject, string path)
    {
        // Returning here also skips the object's whole subtree, since the children are only
        // visited below.
        if (!gameObject.activeSelf)
        {
            return;
        }
        TextMesh textMesh = gameObject.GetComponent<TextMesh>();
        Renderer renderer = gameObject.renderer;
        Vector3 scale = gameObject.transform.localScale;
        // Each extra appears only where the object differs from a plain one, so a scale of 2,1,1
        // adds " scale 2,1,1" and a scale of 1,1,1 adds nothing.
        Console.WriteLine(path
            + (textMesh ? " text \"" + textMesh.text + "\"" : "")
            + (renderer && !renderer.enabled ? " hidden" : "")
            + (renderer && renderer.material.mainTexture ? " texture " + renderer.material.mainTexture.width + "x" + renderer.material.mainTexture.height : "")
            + (scale.x != 1 || scale.y != 1 || scale.z != 1 ? " scale " + scale.x + "," + scale.y + "," + scale.z : ""));
        for (int i = 0; i < gameObject.transform.childCount; ++i)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;
            show(child, path + "/" + child.name);
        }
    }
}
