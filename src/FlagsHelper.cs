/*
 * Treats one named inventory held by SVInventoryManager as a flag store, where a count above zero
 * means the flag is set. Every change goes through SetFlagValueInternal as a signed delta:
 * positive deltas are added through the manager and raise FlagEnabled, and negative ones are
 * removed and raise FlagDisabled. isFlagSet and getFlag take an expression context and argument
 * list so that expressions can read flags by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlagsHelper
{
    private static SVInventory _flags;
    private static SVInventory flags
    {
        get
        {
            // Only a non-null result is cached, so the lookup is retried on each access; until it
            // succeeds every method does nothing or returns false or 0.
            if (_flags == null && SVInventoryManager.Instance != null)
            {
                _flags = SVInventoryManager.Instance.GetInventory(SVInventoryManager.Instance.FlagsInventoryName) as SVInventory;
            }
            return _flags;
        }
    }

    public delegate void FlagChangedHandler(string flagName);
    public static event FlagChangedHandler FlagEnabled;
    public static event FlagChangedHandler FlagDisabled;
    public static SVInventory Flags
    {
        get { return flags; }
    }

    /// <summary>
    /// Flips a flag's on/off state
    /// </summary>
    /// <param name="flagName">flag being modified</param>
    public static void SetFlag(string flagName)
    {
        SetFlag(flagName, "Flag");
    }

    /// <summary>
    /// Flips a flag's on/off state
    /// </summary>
    /// <param name="flagName">flag being modified</param>
    /// <param name="reason">reason this flag is being modified</param>
    public static void SetFlag(string flagName, string reason)
    {
        if (flags != null)
        {
            int value = !IsFlagSet(flagName) ? 1 : 0;
            SetFlagValueInternal(flagName, value, reason);
        }
    }

    /// <summary>
    /// Sets a flag to a specified value
    /// </summary>
    /// <param name="flagName">flag being modified</param>
    /// <param name="value">specified value to set the flag to</param>
    public static void SetFlag(string flagName, int value)
    {
        if (flags != null)
        {
            // Turns the target into a delta: with a count of 2, a value of 5 adds 3, a value of 0
            // removes 2, and a value of 2 changes nothing and raises no event.
            int targetValue = value - flags.GetCount(flagName);
            SetFlagValueInternal(flagName, targetValue, "Flag");
        }
    }

    /// <summary>
    /// Explicitly flags a flag off
    /// </summary>
    /// <param name="flagName">flag to turn off</param>
    public static void ResetFlag(string flagName)
    {
        ResetFlag(flagName, "Flag");
    }

    /// <summary>
    /// Explicitly turns off a flag
    /// </summary>
    /// <param name="flagName">flag to turn off</param>
    /// <param name="reason">Reason flag is being turned off</param>
    public static void ResetFlag(string flagName, string reason)
    {
        if (flags != null)
        {
            // Removes the whole current count, so a flag with a count above 1 also ends at zero.
            int value = IsFlagSet(flagName) ? -flags.GetCount(flagName) : 0;
            SetFlagValueInternal(flagName, value, reason);
        }
    }

    private static void SetFlagValueInternal(string flagName, int value, string reason = "Flag")
    {
        if (flags != null)
        {
            // Events fire after the manager call and only for a nonzero delta; FlagEnabled fires
            // on any increase, even when the flag was already set.
            if (value > 0)
            {
                SVInventoryManager.Instance.Add(SVInventoryManager.Instance.FlagsInventoryName, flagName, value, reason);
                if (FlagEnabled != null)
                {
                    FlagEnabled(flagName);
                }
            }
            else if (value < 0)
            {
                // The manager takes a positive amount to remove, so the delta's sign is flipped.
                SVInventoryManager.Instance.Remove(SVInventoryManager.Instance.FlagsInventoryName, flagName, (value * -1), reason);
                if (FlagDisabled != null)
                {
                    FlagDisabled(flagName);
                }
            }
        }
    }

    public static bool IsFlagSet(string flagName)
    {
        var result = false;
        if (flags != null)
        {
            result = flags.GetCount(flagName) > 0;
        }
        return result;
    }

    public static ProtoExpression.Variant isFlagSet(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
    {
        // Expects the flag name as the first argument; an empty list throws when indexed.
        string flagName = (string)args[0];
        return IsFlagSet(flagName);
    }

    public static int GetFlag(string flagName)
    {
        if (flags != null)
        {
            return flags.GetCount(flagName);
        }
        return 0;
    }

    public static ProtoExpression.Variant getFlag(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
    {
        string flagName = (string)args[0];
        // Returns the raw count rather than a bool, and 0 when the flags inventory is not found.
        return GetFlag(flagName);
    }
}
