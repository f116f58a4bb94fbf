using UnityEngine;

namespace FlashlightFocus
{
    // Narrows (or widens) the cone of the flashlight's own SpotLight by overriding its
    // spotAngle, and restores the captured vanilla angle when the mod is turned off.
    internal static class Focus
    {
        /// <summary>
        /// Last controller captured by Bind; Adjust and Restore act on it, so it must be bound
        /// before either does anything.
        /// </summary>
        private static FlashlightController _fc;
        /// <summary>
        /// Fallback until a spotlight has been seen; EffectiveAngle returns it while nothing is
        /// captured.
        /// </summary>
        private static float _originalAngle = 60f;
        private static bool _captured;

        // Set while the player has switched the flashlight off. The suppression is re-applied
        // after the vanilla Update each frame, see Tick(). Only used for the local player.
        internal static bool ManualOff;

        // Time.unscaledTime the indicator is shown until, so it stays up while scrolling and a
        // little longer after. Unscaled so it keeps fading even if something pauses the game.
        internal static float HudUntil = -99f;
        internal static bool HudVisible => Time.unscaledTime <= HudUntil;

        internal static FlashlightController Local()
        {
            var fc = FlashlightController.Instance;
            // Only touch the flashlight of the local player.
            if (fc == null || fc.PlayerAvatar == null || !fc.PlayerAvatar.isLocal) return null;
            return fc;
        }

        internal static void Bind(FlashlightController fc)
        {
            if (fc == null) return;
            // Rebinding the same controller would recapture spotAngle after Tick has already
            // overridden it, so the modded angle would be taken for the vanilla one.
            if (_fc == fc && _captured) return;

            _fc = fc;
            // A new controller starts with the beam on; a manual-off never carries over to another
            // flashlight.
            ManualOff = false;
            if (fc.spotlight != null)
            {
                _originalAngle = fc.spotlight.spotAngle;
                _captured = true;
                Plugin.Log.LogInfo($"Vanilla flashlight beam width: {_originalAngle:0.#} degrees");
            }
        }

        internal static float EffectiveAngle()
        {
            float user = Plugin.FocusAngle != null ? Plugin.FocusAngle.Value : 0f;
            // A stored angle of 0 (or anything up to 0.01) means vanilla width. Before capture
            // there is no vanilla value to clamp against.
            if (user <= 0.01f || !_captured) return _originalAngle;
            // With the defaults 8 and 120, a stored 150 yields 120 and a stored 3 yields 8.
            return Mathf.Clamp(user, Min(), Max());
        }

        private static float Min()
        {
            // Min and Max are swapped here when configured the wrong way round, so min 120 and max
            // 8 still give the range 8 to 120.
            return Mathf.Clamp(Mathf.Min(Plugin.MinAngle.Value, Plugin.MaxAngle.Value), 1f, 179f);
        }

        private static float Max()
        {
            return Mathf.Clamp(Mathf.Max(Plugin.MinAngle.Value, Plugin.MaxAngle.Value), 1f, 179f);
        }

        // Run after the vanilla Update so its assignments are overridden within the same frame.
        internal static void Tick(FlashlightController fc)
        {
            if (fc == null || fc != Local()) return;

            Bind(fc);
            // Restore also clears ManualOff, so disabling the mod always leaves the beam under
            // vanilla control.
            if (!Plugin.Enabled.Value) { Restore(); return; }

            var spot = fc.spotlight;
            if (spot == null) return;

            float angle = EffectiveAngle();
            // Skips the write when the angle already matches, so the light is not touched every
            // frame.
            if (Mathf.Abs(spot.spotAngle - angle) > 0.001f)
                spot.spotAngle = angle;

            // A manual-off is re-applied every frame rather than once in Toggle().
            if (ManualOff) ForceOff(fc);
            else ForceOnIfLit(fc);
        }

        // Drives Plugin.FocusAngle, which is a config entry rather than a private field.
        // Returns true when the wheel moved, so the caller can swallow the event.
        internal static bool Adjust(float scroll)
        {
            if (_fc == null || _fc.spotlight == null) return false;

            float current = EffectiveAngle();
            // Positive scroll is wheel up; one notch at step 2.5 from 60 gives 57.5.
            float direction = scroll > 0f ? -1f : 1f; // wheel up = narrower
            if (Plugin.InvertScroll.Value) direction = -direction;

            // Keeps a hand-edited step usable even if it lies outside the config range.
            float step = Mathf.Clamp(Plugin.Step.Value, 0.1f, 45f);
            float next = Mathf.Clamp(current + (direction * step), Min(), Max());
            // Rounds to one decimal, so 57.54 is stored as 57.5 and the saved value stays short.
            next = Mathf.Round(next * 10f) / 10f;

            // At a limit the value does not change, so no config write happens, but the indicator
            // is still extended and true returned.
            if (Mathf.Abs(next - current) > 0.001f) Plugin.FocusAngle.Value = next;

            // Extend rather than reset, so continuous scrolling keeps the indicator up.
            HudUntil = Time.unscaledTime + 1.6f;
            return true;
        }

        // The flashlight can be toggled only while it is active and the avatar is not disabled,
        // so the toggle never switches on a flashlight the player is not allowed to use.
        internal static bool CanToggle(FlashlightController fc)
        {
            return fc != null && fc.PlayerAvatar != null && fc.active && !fc.PlayerAvatar.isDisabled;
        }

        internal static void Toggle(FlashlightController fc)
        {
            if (fc == null) return;
            Bind(fc);
            ManualOff = !ManualOff;
            if (!ManualOff) ForceOnIfLit(fc);
        }

        internal static void Restore()
        {
            // ManualOff is cleared before the early return, so it is reset even without a bound
            // controller.
            bool off = ManualOff;
            ManualOff = false;
            if (_fc == null) return;
            if (_fc.spotlight != null && _captured) _fc.spotlight.spotAngle = _originalAngle;
            // Only switches the beam back on if this mod had switched it off.
            if (off) ForceOnIfLit(_fc);
        }

        private static void ForceOff(FlashlightController fc)
        {
            if (fc.spotlight != null && fc.spotlight.enabled) fc.spotlight.enabled = false;
            if (fc.halo != null && fc.halo.enabled) fc.halo.enabled = false;
            // Runs every frame from Tick, overriding whatever the vanilla Update set for
            // LightActive.
            fc.LightActive = false;
        }

        // Only switches things back on during a lit state, so flipping the toggle on while the
        // flashlight is still off does not light the beam out of sync with the hand model.
        private static void ForceOnIfLit(FlashlightController fc)
        {
            if (!fc.active || !IsLitState(fc.currentState)) return;
            if (fc.spotlight != null && !fc.spotlight.enabled) fc.spotlight.enabled = true;
            if (fc.halo != null && !fc.halo.enabled) fc.halo.enabled = true;
            fc.LightActive = true;
        }

        private static bool IsLitState(FlashlightController.State state) =>
            state == FlashlightController.State.Rise || state == FlashlightController.State.On;
    }
}
