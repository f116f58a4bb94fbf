/*
 * Holds the bilingual texts for every config entry and on-screen label, and works out which
 * language to use. Idx turns the Language setting into En or Zh: an explicit choice maps straight
 * across, while Auto or any unmatched value falls back to the game's locale, which FromGame polls
 * at most about once per second. The Row arrays and Pick both index by that result, so every Sec,
 * Name and Desc array must keep English at 0 and Chinese at 1. Find hands a Row to callers by its
 * Id.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace FlashlightFocus
{
    // One config file, both languages: entry names and descriptions follow the selected
    // language, while the values are carried over.
    internal static class Lang
    {
        /// <summary>
        /// These are positions in each Row's Sec, Name and Desc arrays, and the only values Idx
        /// returns.
        /// </summary>
        public const int En = 0, Zh = 1;
        /// <summary>
        /// Index 0 is Auto, and each later option sits one past its language index, which Idx
        /// relies on when it returns i - 1.
        /// </summary>
        public static readonly string[] Options = { "Auto", "English", "中文" };

        /// <summary>
        /// Idx treats a null entry as Auto, so labels still resolve before the setting is bound.
        /// </summary>
        internal static ConfigEntry<string> Cur;

        // Section, name and description of one entry in each language.
        internal class Row
        {
            public string Id;
            public string[] Sec, Name, Desc;
        }

        /// <summary>
        /// Several rows share this array, so their entries land in the same section in both
        /// languages.
        /// </summary>
        private static readonly string[] SecGeneral = { "1.General",        "1.常规"    };
        private static readonly string[] SecFocus   = { "2.Focus",          "2.聚焦"    };

        /// <summary>
        /// Each Id must match a key in LangHost.Legacy and a LangHost.Bind call; Find returns null for
        /// an unknown Id.
        /// </summary>
        internal static readonly Row[] Rows =
        {
            new Row { Id = "enabled",   Sec = SecGeneral,
                Name = new[] { "Enable mod",                         "启用模组" },
                Desc = new[] { "Master switch. When off, the flashlight focus and its manual on/off state are restored to vanilla.",
                               "总开关。关闭后，手电筒聚焦和手动开关状态都会恢复为原版。" } },
            new Row { Id = "focuskey",  Sec = SecGeneral,
                Name = new[] { "Focus key (hold)",                   "聚焦按键（按住）" },
                Desc = new[] { "Hold this key and scroll the mouse wheel to adjust the flashlight beam width. Default: E.",
                               "按住此键并滚动鼠标滚轮即可调节手电筒光束宽度。默认：E。" } },
            new Row { Id = "togglekey", Sec = SecGeneral,
                Name = new[] { "Flashlight toggle key",              "手电筒开关按键" },
                Desc = new[] { "Press in game to switch the flashlight beam on or off. The vanilla flashlight model stays in the hand. Default: X.",
                               "游戏内按下可打开或关闭手电筒光束。原版手电筒模型仍会拿在手上。默认：X。" } },
            new Row { Id = "showtoast", Sec = SecGeneral,
                Name = new[] { "Show on-screen messages",            "显示屏幕提示" },
                Desc = new[] { "Show a short message when the flashlight is switched on or off.",
                               "手电筒打开或关闭时在屏幕上显示简短提示。" } },
            new Row { Id = "showhud",   Sec = SecGeneral,
                Name = new[] { "Show focus indicator",               "显示聚焦指示" },
                Desc = new[] { "Show the beam width indicator while you adjust the focus with the mouse wheel.",
                               "用鼠标滚轮调节聚焦时，显示光束宽度指示条。" } },
            new Row { Id = "focusangle", Sec = SecFocus,
                Name = new[] { "Focus width",                        "聚焦角度" },
                Desc = new[] { "Current beam width in degrees. 0 = use the vanilla flashlight width. Hold the focus key and scroll in game to change it.",
                               "当前光束角度（度）。0 = 使用原版手电筒宽度。游戏内按住聚焦按键滚动滚轮即可改变。" } },
            new Row { Id = "step",      Sec = SecFocus,
                Name = new[] { "Wheel step (degrees)",               "滚轮步进（度）" },
                Desc = new[] { "How many degrees one mouse wheel notch changes the beam width.",
                               "鼠标滚轮每滚动一格改变多少度光束宽度。" } },
            new Row { Id = "min",       Sec = SecFocus,
                Name = new[] { "Narrowest angle",                    "最窄角度" },
                Desc = new[] { "Lower limit of the beam width in degrees. Smaller = a tighter, more focused beam.",
                               "光束宽度的下限（度）。数值越小，光束越集中。" } },
            new Row { Id = "max",       Sec = SecFocus,
                Name = new[] { "Widest angle",                       "最宽角度" },
                Desc = new[] { "Upper limit of the beam width in degrees. Larger = a wider beam.",
                               "光束宽度的上限（度）。数值越大，光束越宽。" } },
            new Row { Id = "invert",    Sec = SecFocus,
                Name = new[] { "Invert scroll direction",            "反转滚轮方向" },
                Desc = new[] { "Off: scroll up narrows the beam. On: scroll up widens it.",
                               "关闭：向上滚动收窄光束。开启：向上滚动放宽光束。" } },
        };

        // The game's locale code, cached for a second so per-frame reads stay cheap.
        private static string _gameCode;
        /// <summary>
        /// Works with _gameCode: FromGame refreshes the code when it is null or more than one
        /// second old.
        /// </summary>
        private static float _gameAt = -99f;

        public static int Idx  // concrete language for entry values / simple labels
        {
            get
            {
                string sys = Cur != null ? Cur.Value : "Auto";
                // Starting at 1 skips Auto, so "English" gives 0 (En) and the third option gives 1
                // (Zh).
                for (int i = 1; i < Options.Length; i++)
                    if (sys == Options[i]) return i - 1;
                // Reached for Auto or for any value that is not in Options.
                return FromGame();
            }
        }

        private static int FromGame()
        {
            if (_gameCode == null || Time.unscaledTime - _gameAt > 1f)
            {
                _gameAt = Time.unscaledTime;
                // A null locale code or a thrown exception both fall back to "en", so the cached
                // code is never null after this block.
                try { _gameCode = (SemiFunc.LocaleGetCode() ?? "en").ToLowerInvariant(); }
                catch { _gameCode = "en"; }
            }
            // Any code beginning with "zh" counts as Chinese; for example "zh-cn" gives Zh, and
            // everything else gives En.
            return _gameCode.StartsWith("zh") ? Zh : En;
        }

        /// <summary>
        /// Reads Idx on every call, so labels follow a change of the setting at once, and a change
        /// of the game locale within the one-second cache.
        /// </summary>
        public static string Pick(string en, string zh) { return Idx == Zh ? zh : en; }

        public static string HudTitle => Pick("FLASHLIGHT FOCUS", "手电筒聚焦");
        /// <summary>
        /// The key name is inserted unchanged into both languages.
        /// </summary>
        public static string HudHint(string key) => Pick(
            "Scroll to adjust  ·  release " + key + " to finish",
            "滚轮调节  ·  松开 " + key + " 完成");
        public static string Narrowest      => Pick("Narrowest beam", "最窄光束");
        public static string Widest         => Pick("Widest beam", "最宽光束");
        public static string ToastOn
            => Pick("Flashlight ON",  "手电筒已打开");
        public static string ToastOff
            => Pick("Flashlight OFF", "手电筒已关闭");
        public static string ToastUnavailable
            => Pick("Flashlight is not available right now", "当前无法使用手电筒");

        internal static Row Find(string id)
        {
            // Linear scan in which the first row with a matching Id wins, so a duplicate Id would
            // hide every later row.
            foreach (var r in Rows) if (r.Id == id) return r;
            return null;
        }
    }
}
