using BepInEx.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace FlashlightFocus
{
    // Owns the [0.Language] entry, the en/zh bilingual bindings, and live language switching.
    internal static class LangHost
    {
        private static ConfigFile _config;
        private static readonly Dictionary<string, ConfigEntryBase> Map = new Dictionary<string, ConfigEntryBase>();
        /// <summary>
        /// -1 until Init runs; Tick does not check for a change before then.
        /// </summary>
        private static int _applied = -1;
        /// <summary>
        /// Negative means no menu refresh is pending.
        /// </summary>
        private static float _refreshAt = -1f;

        // A renamed entry's saved value lives under its old key — a rename alone makes
        // BepInEx treat it as new and fall back to the default. So the value is carried
        // forward via the orphaned-entries dictionary (it is cleared before we save).
        private static readonly Dictionary<string, string> Legacy = new Dictionary<string, string>
        {
            { "enabled", "Enabled" },
            { "focuskey", "FocusKey" },
            { "togglekey", "ToggleKey" },
            { "showtoast", "ShowToast" },
            { "showhud", "ShowHud" },
            { "focusangle", "FocusAngle" },
            { "step", "ScrollStep" },
            { "min", "MinAngle" },
            { "max", "MaxAngle" },
            { "invert", "InvertScroll" },
        };

        public static void Init(ConfigFile config)
        {
            _config = config;

            // Default to Auto (follow game language, English if unsupported).
            Lang.Cur = config.Bind("0.Language", "Language", "Auto",
                new ConfigDescription("Auto = follow the game language (English if unsupported) / 自动 = 跟随游戏语言（不支持则用英文）",
                    new AcceptableValueList<string>(Lang.Options)));
            Lang.Cur.SettingChanged += (s, e) => Apply();
            // Records the starting language so Tick only calls Apply on a real change.
            _applied = Lang.Idx;
        }

        // Binds a setting under the names of the current language and remembers it, so that
        // its Definition and Description can be re-pointed when the language changes.
        public static ConfigEntry<T> Bind<T>(string id, T def, AcceptableValueBase range = null)
        {
            var r = Lang.Find(id);
            // The language is read once, so the section, name and description all come from the
            // same language.
            int idx = Lang.Idx;
            string saved = FindSaved(r);
            // Bind under a new name starts at its default; the saved text is applied right after.
            var e = _config.Bind<T>(r.Sec[idx], r.Name[idx], def, new ConfigDescription(r.Desc[idx], range));
            // Map is keyed by Id, so Apply can look up each row again later.
            Map[id] = e;

            RestoreSaved(e, saved);
            return e;
        }

        // Value saved under this entry's legacy or other-language names (a renamed entry
        // looks brand new and would otherwise reset to its default).
        private static string FindSaved(Lang.Row r)
        {
            try
            {
                var orphaned = GetMember(_config, "OrphanedEntries") as IDictionary;
                if (orphaned == null) return null;

                string saved = null;
                foreach (DictionaryEntry de in orphaned)
                {
                    var def = de.Key as ConfigDefinition;
                    if (def == null) continue;

                    // Matches the legacy key or the name in either language, whatever the section.
                    bool sameSetting = (Legacy.TryGetValue(r.Id, out string oldName) && def.Key == oldName);
                    for (int i = 0; !sameSetting && i < r.Name.Length; i++)
                        sameSetting = (def.Key == r.Name[i]);
                    if (!sameSetting) continue;

                    // The last match wins unless one sits exactly under the current language's
                    // section and name, which ends the search.
                    saved = de.Value as string;
                    if (def.Section == r.Sec[Lang.Idx] && def.Key == r.Name[Lang.Idx]) break;
                }
                return saved;
            }
            catch { return null; }
        }

        private static void RestoreSaved(ConfigEntryBase e, string saved)
        {
            if (saved == null) return;
            try { e.SetSerializedValue(saved); }
            catch { /* unreadable value falls back to the default */ }
        }

        // After all bindings: forget entries that are no longer declared (the old names)
        // so they leave no trace, and write the file.
        public static void Finish()
        {
            try
            {
                var orphaned = GetMember(_config, "OrphanedEntries") as IDictionary;
                // Clearing orphans means the old names are not written back by Save.
                if (orphaned != null) orphaned.Clear();
                _config.Save();
            }
            catch (Exception e) { Plugin.Log.LogWarning("Config cleanup: " + e.Message); }
        }

        // Called every frame from the host: polls the game locale when the setting is Auto.
        public static void Tick()
        {
            // Also catches Auto following a game locale change, which raises no SettingChanged.
            if (_applied >= 0 && Lang.Idx != _applied) Apply();

            // Rebuild the config menu a moment after switching, so the renamed entries and the
            // new texts show without closing and reopening it.
            if (_refreshAt >= 0f && Time.unscaledTime >= _refreshAt)
            {
                _refreshAt = -1f;
                RefreshMenu();
            }
        }

        // Retargets every entry's Definition and Description at the selected language,
        // rebuilds the config file's entry table from them and saves the file.
        // Everything goes through reflection on the compiler-generated backing fields.
        private static void Apply()
        {
            if (_config == null) return;
            try
            {
                int idx = Lang.Idx;
                // Set first, so a failure below does not make Tick retry Apply every frame.
                _applied = idx;

                foreach (var kv in Map)
                {
                    var r = Lang.Find(kv.Key);
                    var e = kv.Value;
                    // Definition and Description have no setters, so the backing fields are
                    // written directly.
                    SetBacking(e, "Definition", new ConfigDefinition(r.Sec[idx], r.Name[idx]));
                    SetBacking(e, "Description", new ConfigDescription(
                        r.Desc[idx],
                        e.Description?.AcceptableValues,
                        e.Description?.Tags ?? new object[0]));
                }

                // Rebuild the table from the retargeted entries, keeping the language
                // entry itself, so Entries and everything reading it see one consistent file.
                var entries = GetMember(_config, "Entries") as IDictionary;
                if (entries != null)
                {
                    // The table is keyed by the old definitions, so it is cleared and rebuilt
                    // under the new keys.
                    entries.Clear();
                    foreach (var e in Map.Values) entries[e.Definition] = e;
                    // The language entry is not in Map, so it is added back on its own.
                    entries[Lang.Cur.Definition] = Lang.Cur;
                }
                else Plugin.Log.LogWarning("ConfigFile.Entries not found, config menu texts may not switch");

                var orphaned = GetMember(_config, "OrphanedEntries") as IDictionary;
                if (orphaned != null) orphaned.Clear();

                _config.Save();
                // The menu refresh is delayed by 0.15 s and runs from Tick.
                _refreshAt = Time.unscaledTime + 0.15f;
                // idx + 1 converts the language index back to its Options label.
                Plugin.Log.LogInfo("Language -> " + Lang.Options[idx + 1]);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Language switch failed: " + e.Message); }
        }

        // Field or property value on the object or a base class (works across BepInEx versions).
        private static object GetMember(object obj, string name)
        {
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? t.GetField("<" + name + ">k__BackingField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f.GetValue(obj);
                var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Skips indexers, which need arguments.
                if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(obj);
            }
            return null;
        }

        // Backing fields of the compiler-generated auto properties.
        private static void SetBacking(object obj, string member, object val)
        {
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField("<" + member + ">k__BackingField",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(obj, val); return; }
            }
            // Thrown when no backing field exists; Apply catches it and logs a warning.
            throw new MissingFieldException(obj.GetType().Name, member);
        }

        // Rebuild MenuAPI's cached entry lists so the open menu (if any) reflects the switch.
        private static void RefreshMenu()
        {
            try
            {
                var apiType  = FindType("MenuLib.MenuAPI");
                var configMenuType = FindType("REPOConfig.ConfigMenu");
                // Does nothing if either menu library is not loaded.
                if (apiType == null || configMenuType == null) return;

                var popupField = configMenuType.GetField("hasPopupMenuOpened", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (popupField != null)
                {
                    object v = popupField.GetValue(null);
                    // A non-bool or missing flag is treated as open.
                    if (v is bool && !(bool)v) return;   // menu closed -> nothing to do
                }

                var closeM = apiType.GetMethod("CloseAllPagesAddedOnTop", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (closeM != null) closeM.Invoke(null, null);

                var rebuildM = configMenuType.GetMethod("CreateModMenu", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (rebuildM != null) rebuildM.Invoke(null, null);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Menu refresh: " + e.Message); }
        }

        private static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Returns the first assembly that defines the type; a missing type yields null
                // rather than an error.
                var t = asm.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}
