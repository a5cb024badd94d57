using UnityEngine;

namespace ChillHook;

/// <summary>
/// Keeps your feet and your aim still while the minigame owns the controls.
/// </summary>
internal static class InputCapture
{
    /// <summary>
    /// Nesting count. Input stays blocked while any holder has not released.
    /// </summary>
    private static int _blocks;
    private static bool _restorePending;

    public static bool IsBlocked
    {
        get { return _blocks > 0; }
    }

    public static void Acquire()
    {
        _blocks++;
        if (_blocks == 1)
        {
            // The cursor stays confined and hidden, and the camera stops taking the mouse,
            // so the fight does not turn the view.
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = false;
            if (GameCamera.instance != null)
            {
                GameReflection.GC_Mouse(GameCamera.instance, false);
            }
        }
    }

    public static void Release()
    {
        // Clamped at zero, so an unmatched Release cannot leave a later Acquire without effect.
        _blocks = Mathf.Max(0, _blocks - 1);
        if (_blocks == 0)
        {
            _restorePending = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            if (GameCamera.instance != null)
            {
                GameReflection.GC_Mouse(GameCamera.instance, true);
            }
        }
    }

    // Called when a save is left for the menu: the count must not carry into the next one.
    public static void Reset()
    {
        _blocks = 0;
        // The camera is not touched here. The next unblocked Tick restores mouse capture.
        _restorePending = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public static void Tick()
    {
        // Mouse capture is switched off again on every tick while blocked, so anything that turns
        // it back on is undone.
        if (IsBlocked)
        {
            if (GameCamera.instance != null)
            {
                GameReflection.GC_Mouse(GameCamera.instance, false);
            }
            return;
        }

        if (_restorePending)
        {
            _restorePending = false;
            if (GameCamera.instance != null)
            {
                GameReflection.GC_Mouse(GameCamera.instance, true);
            }
        }
    }

    public static void BlockPlayerInput(ref bool result)
    {
        if (IsBlocked)
        {
            // This only ever forces false. An unblocked result passes through unchanged.
            result = false;
        }
    }
}
