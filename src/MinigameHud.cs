using UnityEngine;

namespace ChillHook;

/// <summary>
/// Round fishing screen: a pond with its own opaque backing, a net around the centre that marks
/// the catch window, the fish the player steers, and a catch progress bar with help text.
/// </summary>
public sealed class MinigameHud : MonoBehaviour
{
    /// <summary>Radius of the pond on screen.</summary>
    private const float OuterRadiusPx = 100f;

    // Texture resolution of the shared disc texture and the width of its soft edge.
    private const int DiscTexSize = 128;
    /// <summary>
    /// Width of the alpha ramp in texels of the 128-texel disc; stretched to the 200 px pond it
    /// blurs over about 4.7 px.
    /// </summary>
    private const float DiscSoftEdge = 3f;

    /// <summary>Distance the frame keeps from the screen edges.</summary>
    private const float Margin = 32f;

    /// <summary>Space between the frame and the scene inside it.</summary>
    private const float Pad = 14f;

    /// <summary>
    /// Frame border width; the pond rim is the same width because the pond fill is drawn this much
    /// smaller.
    /// </summary>
    private const float BorderW = 3f;

    /// <summary>Gap between the pond and the catch bar.</summary>
    private const float BarGap = 12f;

    /// <summary>Height of the catch progress bar.</summary>
    private const float BarHeight = 20f;

    /// <summary>Gap between the catch bar and the help line.</summary>
    private const float TextGap = 8f;

    private const float HintHeight = 24f;

    /// <summary>Size the fish icon is drawn at.</summary>
    private const float FishIconSize = 36f;

    private const float FishShadowOffset = 2f;

    private static readonly Color PanelFill = new Color(0.10f, 0.07f, 0.04f, 0.85f);
    private static readonly Color PanelBorder = new Color(0.38f, 0.28f, 0.18f, 0.95f);
    private static readonly Color PanelHighlight = new Color(0.22f, 0.16f, 0.10f, 0.6f);
    private static readonly Color PondFill = new Color(0.05f, 0.09f, 0.12f, 0.9f);
    private static readonly Color PondRim = new Color(0.42f, 0.33f, 0.22f, 0.95f);
    private static readonly Color RippleColor = new Color(0.15f, 0.25f, 0.30f, 0.3f);
    private static readonly Color NetSafe = new Color(0.25f, 0.55f, 0.22f, 0.4f);
    private static readonly Color NetDanger = new Color(0.60f, 0.38f, 0.12f, 0.4f);
    private static readonly Color NetRope = new Color(0.50f, 0.38f, 0.22f, 0.65f);
    private static readonly Color NetGrid = new Color(0.40f, 0.30f, 0.18f, 0.3f);
    private static readonly Color FishShadow = new Color(0f, 0f, 0f, 0.40f);
    private static readonly Color BarBack = new Color(0.06f, 0.05f, 0.03f, 0.92f);
    private static readonly Color BarFill = new Color(0.40f, 0.58f, 0.25f, 1f);
    private static readonly Color BarFillFull = new Color(0.55f, 0.78f, 0.32f, 1f);
    private static readonly Color BarBorder = new Color(0.30f, 0.22f, 0.14f, 0.8f);
    private static readonly Color TextNormal = new Color(0.88f, 0.82f, 0.70f, 1f);
    private static readonly Color TextCaught = new Color(0.50f, 0.88f, 0.40f, 1f);

    /// <summary>
    /// Static so Show and Hide need no reference; only one HUD exists at a time.
    /// </summary>
    private static MinigameHud _instance;
    private static MinigameCore _core;
    private static Sprite _fishIcon;
    static Texture2D _solid, _disc;
    /// <summary>
    /// Negative so the first EnsureTextures call always bakes the disc.
    /// </summary>
    static float _discBakedDiameter = -1f;
    GUIStyle _barStyle, _hintStyle;               // IMGUI label styles, built once

    /// <summary>Show the HUD for a fight, creating the hidden GameObject on first use.</summary>
    public static void Show(MinigameCore core, Sprite icon = null)
    {
        // Unity's overloaded null check also catches an instance whose GameObject was destroyed,
        // so a fresh one is made then.
        if (_instance == null)
        {
            var go = new GameObject("ChillHook_MinigameHud");
            // Keeps the HUD across scene loads; Hide only deactivates it.
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<MinigameHud>();
        }
        _core = core;
        _fishIcon = icon;
        if (!_instance.gameObject.activeSelf) _instance.gameObject.SetActive(true);
    }

    /// <summary>Hide the HUD (the instance is kept for reuse: no creating or destroying mid-fight).</summary>
    public static void Hide()
    {
        _core = null;
        _fishIcon = null;
        if (_instance != null && _instance.gameObject.activeSelf) _instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// The textures are static and HideAndDontSave, so nothing frees them unless this releases
    /// them.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this) _instance = null;
        _core = null;
        _fishIcon = null;
        ReleaseTextures();
    }

    void OnGUI()
    {
        // OnGUI runs several times per frame (layout, repaint); the local copy keeps one core for
        // the whole pass even if Hide clears the field.
        var core = _core;
        if (core == null) return;
        if (_barStyle == null) BuildStyles();

        // Fixed-size layout: the frame sits at the right edge, vertically centred, with the
        // pond centre at the frame's middle width. kStage maps fight units to screen pixels.
        const float kStage = OuterRadiusPx / SkillCurve.OuterRadius;
        // 200 is the pond diameter; with this constant argument the disc is baked once and never
        // re-baked.
        EnsureTextures(200f);

        // 34 = 2 × (Pad + BorderW), so the 200 px bar starting Pad + BorderW in gets equal
        // margins: 17 + 200 + 17 = 234. The height totals 298.
        const float innerW = 200f + 34f;                   // pond + net slack
        const float innerH = 200f + 34f + BarGap + BarHeight + TextGap + HintHeight;
        float px = Screen.width - Margin - innerW;         // right edge, vertically centred
        float py = (Screen.height - innerH) / 2f;
        // Max keeps the upper bound at least Margin, so on a screen too small for the frame it
        // pins to the top-left margin and overflows right or bottom.
        px = Mathf.Clamp(px, Margin, Mathf.Max(Margin, Screen.width - Margin - innerW));
        py = Mathf.Clamp(py, Margin, Mathf.Max(Margin, Screen.height - Margin - innerH));

        // Both land 117 px from the frame's left and top edges, putting the pond inside border and
        // pad.
        float cx = px + innerW * 0.5f;                     // the pond's centre: the middle
        float pondCy = py + Pad + BorderW + OuterRadiusPx; // of the frame, above the catch bar
        // Border first, then the fill inset by BorderW over it; drawing them the other way round
        // hides the border.
        FillRect(new Rect(px, py, innerW, innerH), PanelBorder);
        FillRect(new Rect(px + BorderW, py + BorderW, innerW - BorderW * 2f, innerH - BorderW * 2f), PanelFill);
        FillRect(new Rect(px + BorderW, py + BorderW, innerW - BorderW * 2f, 2f), PanelHighlight);

        // ---- the pond: its own opaque backing so the world never shows through ----
        DrawDisc(cx, pondCy, OuterRadiusPx, PondRim);
        DrawDisc(cx, pondCy, OuterRadiusPx - BorderW, PondFill);

        // Three ripple rings inside the pond, largest first so each stays visible.
        foreach (float frac in new[] { 0.75f, 0.5f, 0.25f })
        {
            float r = OuterRadiusPx * frac;
            DrawRing(cx, pondCy, r, RippleColor, 1.5f);
        }

        // ---- the net around the centre ----
        float netR = Mathf.Clamp(core.CentreRadius * kStage, 0f, OuterRadiusPx - BorderW);
        // The rope must come before the tint: DrawRing paints PondFill over its interior and would
        // erase an earlier net disc, as the ripples' interiors are erased here.
        DrawRing(cx, pondCy, netR, NetRope, 2.5f);
        DrawDisc(cx, pondCy, netR, core.InCentre ? NetSafe : NetDanger);
        DrawNetGrid(cx, pondCy, netR, NetGrid);

        float fx = cx + core.DotX * kStage;
        float fy = pondCy - core.DotY * kStage;            // dot Y is up-positive
        DrawFish(fx, fy, core);

        // ---- catch bar + help text below the pond ----
        float left = px + Pad + BorderW;
        // Pond bottom, its rim, then the gap; with this layout the bar top is py + 232.
        float barTop = pondCy + OuterRadiusPx + BorderW + BarGap;
        Rect barRect = new Rect(left, barTop, 200f, BarHeight);
        FillRect(new Rect(left - 1f, barTop - 1f, 200f + 2f, BarHeight + 2f), BarBorder);
        FillRect(barRect, BarBack);
        float p = Mathf.Clamp01(core.Progress);
        // Skipped at zero so no empty rect is drawn.
        if (p > 0f) FillRect(new Rect(left, barTop, 200f * p, BarHeight), core.Caught ? BarFillFull : BarFill);
        // GUI.color persists across draws, so it is reset to white after each label.
        GUI.color = TextNormal;
        GUI.Label(barRect, CatchLabel(p), _barStyle);
        GUI.color = Color.white;

        bool caught = core.Caught;
        // Starts at px + Pad with width 206, so its centre is px + 117, the same as the bar and
        // pond.
        Rect hintRect = new Rect(px + Pad, barTop + BarHeight + TextGap, 200f + BorderW * 2f, HintHeight);
        // The style is shared, so fontStyle is set in both states every pass; setting it only when
        // caught would leave later fights bold.
        _hintStyle.fontStyle = caught ? FontStyle.Bold : FontStyle.Normal;
        GUI.color = caught ? TextCaught : TextNormal;
        GUI.Label(hintRect, caught ? "Caught!" : "Keep the fish in the net", _hintStyle);
        GUI.color = Color.white;
    }

    /// <summary>
    /// The fish at (cx,cy), rotated to face along the dot's offset from the centre. Uses the fish's
    /// icon when one was given; without one, falls back to a plain marker.
    /// </summary>
    static void DrawFish(float cx, float cy, MinigameCore core)
    {
        var dir = new Vector2(core.DotX, core.DotY);
        float heading = 0f;
        // 0.01 squared is a 0.1-unit offset; nearer the centre the heading stays 0 instead of
        // spinning on a tiny vector.
        if (dir.sqrMagnitude > 0.01f)
            heading = Mathf.Atan2(-dir.y, dir.x) * Mathf.Rad2Deg; // screen y is down, so negate dot Y

        if (_fishIcon != null && _fishIcon.texture != null)
        {
            // Shadow first so the icon covers it.
            DrawSprite(cx + FishShadowOffset, cy + FishShadowOffset, _fishIcon, FishIconSize, heading, FishShadow);
            DrawSprite(cx, cy, _fishIcon, FishIconSize, heading, Color.white);
            return;
        }

        // Marker radii: shadow 14.4 px, dark outline 16.2 px, light fill 12.6 px.
        DrawDisc(cx + FishShadowOffset, cy + FishShadowOffset, FishIconSize * 0.4f, FishShadow);
        DrawDisc(cx, cy, FishIconSize * 0.45f, new Color(0.15f, 0.12f, 0.08f, 0.95f));
        DrawDisc(cx, cy, FishIconSize * 0.35f, new Color(0.85f, 0.72f, 0.35f, 1f));
    }

    /// <summary>Draw a full sprite centred on (cx,cy), scaled to `size` wide, rotated by
    /// `angle` degrees, tinted, preserving its aspect ratio and using its atlas region.</summary>
    static void DrawSprite(float cx, float cy, Sprite sprite, float size, float angle, Color tint)
    {
        if (sprite == null || sprite.texture == null) return;

        var tr = sprite.textureRect;                       // source pixel rect of this sprite within the atlas
        float aspect = tr.width / tr.height;
        // Width is fixed at size; a 64×32 source rect draws at 36×18 px.
        float h = size / aspect;

        var prevColor = GUI.color;
        GUI.color = tint;
        // This rotates GUI.matrix; the reverse rotation below must always follow or every later
        // draw stays rotated.
        GUIUtility.RotateAroundPivot(angle, new Vector2(cx, cy));

        // textureRect is in atlas pixels; dividing by the texture size gives the 0..1 coordinates
        // DrawTextureWithTexCoords expects.
        var uv = new Rect(tr.x / sprite.texture.width, tr.y / sprite.texture.height,
                          tr.width / sprite.texture.width, tr.height / sprite.texture.height);
        GUI.DrawTextureWithTexCoords(new Rect(cx - size * 0.5f, cy - h * 0.5f, size, h), sprite.texture, uv, true);

        GUIUtility.RotateAroundPivot(-angle, new Vector2(cx, cy));
        GUI.color = prevColor;
    }

    static void DrawNetGrid(float cx, float cy, float radius, Color color)
    {
        // Below 8 px a 14 px grid would leave at most two lines.
        if (radius < 8f) return;
        const float lineT = 1.5f;
        const float step = 14f;
        for (float dy = -radius; dy <= radius; dy += step)
        {
            // Half-chord of the circle at this row; Max guards against a tiny negative from
            // rounding at dy = ±radius.
            float hx = Mathf.Sqrt(Mathf.Max(0f, radius * radius - dy * dy));
            FillRect(new Rect(cx - hx, cy + dy - lineT * 0.5f, hx * 2f, lineT), color);
        }
        for (float dx = -radius; dx <= radius; dx += step)
        {
            float hy = Mathf.Sqrt(Mathf.Max(0f, radius * radius - dx * dx));
            FillRect(new Rect(cx + dx - lineT * 0.5f, cy - hy, lineT, hy * 2f), color);
        }
    }

    /// <summary>Soft-edged annulus: the outer disc in `color` with the pond colour punched out
    /// inside it -- a stroke whose two edges are both anti-aliased like the discs'.</summary>
    static void DrawRing(float cx, float cy, float radius, Color color, float thickness)
    {
        if (radius < 2f) return;
        var prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(new Rect(cx - radius, cy - radius, radius * 2f, radius * 2f), _disc);
        // The hole is painted with PondFill, so rings only look right on the pond and overwrite
        // anything already drawn inside them.
        GUI.color = PondFill;
        float inner = Mathf.Max(0f, radius - thickness);
        GUI.DrawTexture(new Rect(cx - inner, cy - inner, inner * 2f, inner * 2f), _disc);
        GUI.color = prev;
    }

    /// <summary>
    /// GUI.skin is only available inside OnGUI, which is why this is built lazily from there.
    /// </summary>
    void BuildStyles()
    {
        _barStyle = new GUIStyle(GUI.skin.label);
        _barStyle.alignment = TextAnchor.MiddleCenter;
        _barStyle.fontSize = 13;
        _barStyle.fontStyle = FontStyle.Bold;
        _barStyle.normal.textColor = Color.white;
        _hintStyle = new GUIStyle(GUI.skin.label);
        _hintStyle.alignment = TextAnchor.MiddleCenter;
        _hintStyle.fontSize = 14;
        _hintStyle.normal.textColor = Color.white;
    }

    static string[] _catchLabels;

    /// <summary>The bar's label "Catch N%" as a pre-built string, indexed 0-100.</summary>
    static string CatchLabel(float progress01)
    {
        // Built once so the label allocates no string per OnGUI call.
        if (_catchLabels == null)
        {
            _catchLabels = new string[101];
            for (int i = 0; i <= 100; i++) _catchLabels[i] = "Catch " + i + "%";
        }
        // Rounds to the nearest percent, so 0.996 shows 100; out-of-range input is clamped.
        int n = Mathf.Clamp(Mathf.RoundToInt(progress01 * 100f), 0, 100);
        return _catchLabels[n];
    }

    /// <summary>Fill a rectangle with a solid colour (GUI alpha = colour alpha).</summary>
    static void FillRect(Rect rect, Color color)
    {
        var prev = GUI.color;
        GUI.color = color;
        // _solid is white, so GUI.color alone sets the fill colour.
        GUI.DrawTexture(rect, _solid);
        GUI.color = prev;
    }

    /// <summary>
    /// Draw a disc by stretching the shared soft disc texture to the requested size.
    /// </summary>
    static void DrawDisc(float cx, float cy, float radius, Color color)
    {
        // Under half a pixel of radius there is nothing worth drawing.
        if (radius <= 0.5f) return;
        var prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(new Rect(cx - radius, cy - radius, radius * 2f, radius * 2f), _disc);
        GUI.color = prev;
    }

    static void EnsureTextures(float onScreenDiameter)
    {
        if (_solid == null)
        {
            _solid = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _solid.SetPixel(0, 0, Color.white);
            // No mipmaps; marking it non-readable drops the CPU copy, so its pixels can't be
            // changed afterwards.
            _solid.Apply(false, true);
            // HideAndDontSave keeps it through scene loads; it must be destroyed explicitly.
            _solid.hideFlags = HideFlags.HideAndDontSave;
        }
        // Re-bakes only when the requested diameter moves more than 8 px from the baked one.
        if (_disc != null && Mathf.Abs(_discBakedDiameter - onScreenDiameter) <= 8f) return;
        // A HideAndDontSave texture is never unloaded, so the old one is destroyed before it is
        // replaced.
        if (_disc != null) Object.Destroy(_disc);
        // Bake an antialiased disc and let the texture filtering scale it.
        var tex = new Texture2D(DiscTexSize, DiscTexSize, TextureFormat.RGBA32, false);
        float r = DiscTexSize * 0.5f;
        for (int y = 0; y < DiscTexSize; y++)
        {
            for (int x = 0; x < DiscTexSize; x++)
            {
                // Distance is measured from each texel's centre, hence the +0.5.
                float dx = x + 0.5f - r, dy = y + 0.5f - r;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                // Alpha is 1 inside r − 3 and falls to 0 at r; a texel 62.5 from the centre gets
                // 0.5.
                float a = Mathf.Clamp01((r - d) / DiscSoftEdge);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        }
        tex.Apply(false, true);
        tex.hideFlags = HideFlags.HideAndDontSave;
        _disc = tex;
        _discBakedDiameter = onScreenDiameter;
    }

    static void ReleaseTextures()
    {
        if (_disc != null) { Object.Destroy(_disc); _disc = null; }
        if (_solid != null) { Object.Destroy(_solid); _solid = null; }
        // Forces a fresh bake if the HUD is shown again.
        _discBakedDiameter = -1f;
    }
}
