/*
 * Provides Hashtable lookups that return the caller's default when the key is absent. The int,
 * long and float overloads unbox the stored value as double before narrowing, so a value boxed as
 * any other type throws InvalidCastException. The bool overload matches the value's text against
 * "true" ignoring case.
 */
using UnityEngine;
using System.Collections;

public static class Extensions
{
    /// <summary>
    /// A direct cast that throws InvalidCastException if the stored type differs from T. Calls with
    /// int, long, float or bool defaults bind to the non-generic overloads below.
    /// </summary>
    public static T TryGet<T>(this Hashtable ht, string name, T defValue)
    {
        if (ht.ContainsKey(name))
        {
            return (T)ht[name];
        }
        else
        {
            return defValue;
        }
    }

    public static int TryGet(this Hashtable ht, string name, int defValue)
    {
        if (ht.ContainsKey(name))
        {
            // The double-to-int cast truncates toward zero: 3.9 gives 3.
            return (int)(double)ht[name];
        }
        else
        {
            return defValue;
        }
    }

    public static long TryGet(this Hashtable ht, string name, long defValue)
    {
        if (ht.ContainsKey(name))
        {
            return (long)(double)ht[name];
        }
        else
        {
            return defValue;
        }
    }

    public static float TryGet(this Hashtable ht, string name, float defValue)
    {
        if (ht.ContainsKey(name))
        {
            return (float)(double)ht[name];
        }
        else
        {
            return defValue;
        }
    }

    public static bool TryGet(this Hashtable ht, string name, bool defValue)
    {
        if (ht.ContainsKey(name))
        {
            // A present key holding null throws on ToString. Any text other than "true" in any
            // casing gives false.
            return ht[name].ToString().ToLower() == "true";
        }
        else
        {
            return defValue;
        }
    }
}
