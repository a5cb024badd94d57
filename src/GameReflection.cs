/*
 * Looks up private FishingFloat members and the GameCamera mouse-capture field once, through
 * Harmony's AccessTools, when the class initialises, and wraps each in a small typed call. Callers
 * pass the target instance and any arguments. FF_Msg forwards the message text and the top flag,
 * and FF_Catch passes the fish, or null, as the float's catch.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ChillHook;

/// <summary>
/// Cached reflection accessors. Resolved once — never per frame.
/// </summary>
internal static class GameReflection
{
    internal static readonly FieldInfo FF_m_nview = AccessTools.Field(typeof(FishingFloat), "m_nview");
    internal static readonly MethodInfo FF_GetOwner = AccessTools.Method(typeof(FishingFloat), "GetOwner");
    internal static readonly MethodInfo FF_TryToHook = AccessTools.Method(typeof(FishingFloat), "TryToHook");
    internal static readonly MethodInfo FF_SetCatch = AccessTools.Method(typeof(FishingFloat), "SetCatch");
    internal static readonly MethodInfo FF_Message = AccessTools.Method(typeof(FishingFloat), "Message");

    internal static readonly FieldInfo GC_m_mouseCapture = AccessTools.Field(typeof(GameCamera), "m_mouseCapture");

    internal static ZNetView FF_NView(FishingFloat ff)
    {
        return FF_m_nview.GetValue(ff) as ZNetView;
    }

    internal static Character FF_Owner(FishingFloat ff)
    {
        // The owner comes back as a Character; a result of any other type becomes null through the
        // as cast.
        return FF_GetOwner.Invoke(ff, null) as Character;
    }

    internal static void FF_Hook(FishingFloat ff)
    {
        FF_TryToHook.Invoke(ff, null);
    }

    internal static void FF_Catch(FishingFloat ff, Fish fish)
    {
        FF_SetCatch.Invoke(ff, new object[] { fish });
    }

    internal static void FF_Msg(FishingFloat ff, string msg, bool top)
    {
        FF_Message.Invoke(ff, new object[] { msg, top });
    }

    internal static void GC_Mouse(GameCamera cam, bool value)
    {
        GC_m_mouseCapture.SetValue(cam, value);
    }
}
