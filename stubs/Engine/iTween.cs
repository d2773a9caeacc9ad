// Stand-in for the iTween animation plug-in (on no package registry): Hash, and ScaleTo moving the local scale
// linearly, frame by frame, as a component on the target.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Scales the target's local scale linearly over the given time; unlike iTween, which honours them,
/// ScaleTo here reads only x, y, z and time and ignores easetype, delay and all other keys.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        target.AddComponent<iTween>().StartCoroutine(scale(target.transform, args));
    }

    private static IEnumerator scale(Transform target, Hashtable args)
    {
        Vector3 from = target.localScale;
        Vector3 to = new Vector3(axis(args, "x", from.x), axis(args, "y", from.y), axis(args, "z", from.z));
        float time = Convert.ToSingle(args["time"]);
        float elapsed = 0;
        do
        {
            yield return null;
            elapsed += Time.deltaTime;
            float t = time > 0 ? Math.Min(elapsed / time, 1) : 1;
            target.localScale = new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
        }
        while (elapsed < time);
    }

    private static float axis(Hashtable args, string name, float current)
    {
        return args.ContainsKey(name) ? Convert.ToSingle(args[name]) : current;
    }
}
