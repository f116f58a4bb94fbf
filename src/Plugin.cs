using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;

namespace FlashlightFocus
{
    [BepInPlugin(Guid, "Flashlight Focus 手电筒聚焦", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.branonix.repo.flashlightfocus";
        public const string Version = "1.0.0";

        internal static BepInEx.Logging.ManualLogSource Log;

        // Configuration.
        //
        // FocusAngle is a real setting: it shows in the config menu, is validated on every
        // write, and persists. The scroll handling just writes the value, which keeps a
        // single source of truth for the angle.
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyCode> FocusKey, ToggleKey;
        internal static ConfigEntry<bool> ShowToast, ShowHud;
        internal static ConfigEntry<float> FocusAngle;
        internal static ConfigEntry<float> Step;
        internal static ConfigEntry<float> MinAngle, MaxAngle;
        internal static ConfigEntry<bool> InvertScroll;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // Init must run before any Bind call: it sets the config file and the language that Bind
            // binds under.
            LangHost.Init(Config);
            Enabled     = LangHost.Bind("enabled",     true);
            FocusKey    = LangHost.Bind("focuskey",    KeyCode.E);
            ToggleKey   = LangHost.Bind("togglekey",   KeyCode.X);
            ShowToast   = LangHost.Bind("showtoast",   true);
            ShowHud     = LangHost.Bind("showhud",     true);
            // 0 is allowed as the vanilla-width marker, which is why the range starts at 0 and not
            // at 1.
            FocusAngle  = LangHost.Bind("focusangle",  0f,   new AcceptableValueRange<float>(0f, 179f));
            Step        = LangHost.Bind("step",        2.5f, new AcceptableValueRange<float>(0.5f, 20f));
            MinAngle    = LangHost.Bind("min",         8f,   new AcceptableValueRange<float>(1f, 179f));
            MaxAngle    = LangHost.Bind("max",         120f, new AcceptableValueRange<float>(1f, 179f));
            InvertScroll= LangHost.Bind("invert",      false);
            // Must follow every Bind call, since each one still reads the orphaned values that Finish
            // clears.
            LangHost.Finish();

            // Turning the mod off has to restore the flashlight immediately rather than on
            // the next per-frame pass, in case the controller is not updating right then.
            Enabled.SettingChanged += OnEnabledChanged;

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Patches));

            Log.LogInfo("Flashlight Focus " + Version + " loaded");
        }

        private static void OnEnabledChanged(object sender, EventArgs e)
        {
            if (!Enabled.Value) Focus.Restore();
        }

        private void Update()
        {
            try
            {
                LangHost.Tick();
                // Restores on every frame while disabled; Restore only resets the angle once a
                // spotlight has been captured.
                if (!Enabled.Value) { Focus.Restore(); return; }

                var fc = Focus.Local();
                if (fc == null) return;

                // Binds here as well as in Tick, so Adjust has a controller even before the next
                // vanilla Update.
                Focus.Bind(fc);

                if (!InputAllowed()) return;

                // Scroll adjusts the beam only while the focus key is held.
                if (FocusKey.Value != KeyCode.None && Input.GetKey(FocusKey.Value))
                {
                    float scroll = Input.mouseScrollDelta.y;
                    // The event is not consumed here, so the game still sees the same scroll.
                    if (Mathf.Abs(scroll) > 0.01f) Focus.Adjust(scroll);
                }

                // Flashlight on/off. The vanilla flashlight model stays in the hand; only
                // the beam is switched, see Focus.ManualOff.
                if (ToggleKey.Value != KeyCode.None && Input.GetKeyDown(ToggleKey.Value))
                {
                    if (Focus.CanToggle(fc))
                    {
                        Focus.Toggle(fc);
                        // Reads ManualOff after Toggle, so the message shows the new state.
                        Toast(Focus.ManualOff ? Lang.ToastOff : Lang.ToastOn);
                    }
                    else Toast(Lang.ToastUnavailable);
                }
            }
            catch (Exception e) { Log.LogWarning(e.ToString()); }
        }

        // True when gameplay input is open: not in a menu level, no text input active,
        // no menu page open and input not disabled by the game.
        private static bool InputAllowed()
        {
            // Blocks both keys while a menu, text field or game input lock is active, so typing an
            // E or X does nothing.
            if (SemiFunc.MenuLevel() || !SemiFunc.NoTextInputsActive()) return false;
            if (MenuManager.instance != null && MenuManager.instance.currentMenuPage != null) return false;
            if (GameDirector.instance != null && GameDirector.instance.DisableInput) return false;
            return true;
        }

        private float _toastT = -99f;

        private void Toast(string s)
        {
            if (ShowToast.Value)
            {
                _toast = s;
                _toastT = Time.unscaledTime;
            }
        }

        private string _toast;

        private void OnGUI()
        {
            if (!Enabled.Value) return;
            // A message stays on screen for 2.2 s of unscaled time.
            if (ShowToast.Value && _toast != null && Time.unscaledTime - _toastT <= 2.2f)
                DrawToast(_toast);

            if (ShowHud.Value && Focus.HudVisible)
                DrawFocusHud();
        }

        private static void DrawToast(string text)
        {
            var style = new GUIStyle(GUI.skin.label) { fontSize = 22, alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            var rect = new Rect(0, Screen.height * 0.2f, Screen.width, 40);
            DrawLabel(rect, text, style, Color.white);
        }

        // A card-style indicator shown while the wheel is being used: a title and value line
        // above a thin beam-width bar and a hint, placed near the bottom of the screen.
        private static void DrawFocusHud()
        {
            // Keeps a 20 px margin on each side on narrow screens.
            float width = Mathf.Min(460f, Screen.width - 40f);
            float height = 100f;
            float x = (Screen.width - width) * 0.5f;
            float y = Screen.height - height - 120f;

            // Backplate
            var panel = new Rect(x, y, width, height);
            var prev = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.58f);
            GUI.DrawTexture(panel, Texture2D.whiteTexture);
            GUI.color = prev;

            float angle = Focus.EffectiveAngle();
            float min = Mathf.Min(MinAngle.Value, MaxAngle.Value);
            float max = Mathf.Max(MinAngle.Value, MaxAngle.Value);
            // A zero-width range draws the bar half full instead of dividing by zero.
            float fraction = max > min ? Mathf.InverseLerp(min, max, angle) : 0.5f;

            var titleStyle = new GUIStyle(GUI.skin.label)
            { fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            var valueStyle = new GUIStyle(GUI.skin.label)
            { fontSize = 26, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
            var hintStyle = new GUIStyle(GUI.skin.label)
            { fontSize = 13, alignment = TextAnchor.MiddleCenter };

            // Top row
            DrawLabel(new Rect(x + 18, y + 8, width - 36, 24), Lang.HudTitle, titleStyle,
                new Color(1f, 0.92f, 0.66f));
            DrawLabel(new Rect(x + 18, y + 8, width - 36, 24), angle.ToString("0.#") + "°",
                valueStyle, Color.white);

            // Thin beam-width bar
            var barBg = new Rect(x + 18, y + 44, width - 36, 8);
            prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.18f);
            GUI.DrawTexture(barBg, Texture2D.whiteTexture);
            GUI.color = prev;
            var bar = new Rect(barBg.x, barBg.y, barBg.width * Mathf.Clamp01(fraction), barBg.height);
            prev = GUI.color;
            GUI.color = new Color(1f, 0.84f, 0.32f, 1f);
            GUI.DrawTexture(bar, Texture2D.whiteTexture);
            GUI.color = prev;

            // Hint
            string hint = Lang.HudHint(FocusKey.Value.ToString());
            // The 0.05 tolerance covers the one-decimal rounding in Adjust.
            if (Mathf.Abs(angle - min) < 0.05f) hint = Lang.Narrowest + "  ·  " + hint;
            else if (Mathf.Abs(angle - max) < 0.05f) hint = Lang.Widest + "  ·  " + hint;
            DrawLabel(new Rect(x + 18, y + 60, width - 36, 24), hint, hintStyle,
                new Color(0.88f, 0.88f, 0.88f));
        }

        // Draws text with a dark drop shadow for legibility over any background.
        private static void DrawLabel(Rect r, string text, GUIStyle style, Color color)
        {
            var shadow = new GUIStyle(style);
            shadow.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), text, shadow);
            // Writes to the caller's style, so the colour stays on that style after the call.
            style.normal.textColor = color;
            GUI.Label(r, text, style);
        }

        private void OnDestroy()
        {
            // Puts the vanilla angle back and turns the beam on again when the plugin is unloaded.
            try { Focus.Restore(); } catch { }
            _harmony?.UnpatchSelf();
        }
    }
}
