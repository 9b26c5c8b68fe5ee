using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    /// <summary>
    /// Shared by all scripts, with one entry per lock name: the behaviour that started the
    /// coroutine, and the coroutine. A finished coroutine's entry stays until the same name is used
    /// again.
    /// </summary>
    public static Dictionary<string, (MonoBehaviour owner, Coroutine routine)> processes = new Dictionary<string, (MonoBehaviour owner, Coroutine routine)>();

    #region Coroutines

    public static Coroutine ExclusiveProcess<T>(this MonoBehaviour script, float duration, float delay,
        Action<float, T[]> step,
        AnimationCurve curve, string lockName, params T[] args)
    {
        // Stop and drop any process already held under lockName first. This keeps only the newest
        // animation on that name running, and lets the Add below never meet a duplicate key.
        if (processes.ContainsKey(lockName))
        {
            // Only the behaviour that started a coroutine can stop it.
            if (processes[lockName].routine != null && processes[lockName].owner != null)
                processes[lockName].owner.StopCoroutine(processes[lockName].routine);
            processes.Remove(lockName);
        }

        var result = script.Process(duration, delay, step, curve, args);

        processes.Add(lockName, (script, result));
        return result;
    }

    public static Coroutine Process<T>(this MonoBehaviour script, float duration, float delay, Action<float, T[]> step,
        AnimationCurve curve = null, params T[] args)
    {
        return script.StartCoroutine(Toolkit.DefaultCoroutine(duration, delay, step,
            null, curve, args));
    }

    /// <summary>
    /// For steps that take no arguments, so no type argument has to be written.
    /// </summary>
    public static Coroutine Process(this MonoBehaviour script, float duration, float delay, Action<float, object[]> step,
        AnimationCurve curve = null)
    {
        return script.Process<object>(duration, delay, step, curve);
    }

    public static Coroutine Schedule<T>(this MonoBehaviour script, Action<T> action, float delay, T args)
    {
        return script.StartCoroutine(Toolkit.ScheduleCoroutine(action, delay, args));
    }

    public static Coroutine Schedule<T>(this MonoBehaviour script, Action<T[]> action, float delay, params T[] args)
    {
        return script.StartCoroutine(Toolkit.ScheduleCoroutine(action, delay, args));
    }

    public static Coroutine Schedule(this MonoBehaviour script, Action action, float delay)
    {
        return script.StartCoroutine(Toolkit.ScheduleCoroutine(action, delay));
    }

    #endregion

    /// <summary>
    /// Drops the null entries of the list in place, keeping the others in order.
    /// </summary>
    public static void TrimList<T>(this List<T> list)
    {
        list.RemoveAll(item => item == null);
    }

    /// <summary>
    /// Raises only the first character, e.g. "captain" becomes "Captain". Throws on an empty or
    /// null string.
    /// </summary>
    public static string FirstUppercase(this string s)
    {
        return char.ToUpper(s[0]) + s.Substring(1);
    }
}
