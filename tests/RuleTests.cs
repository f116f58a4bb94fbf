/*
 * Checks the rules between a stored value and the beam: 0 as the vanilla marker, clamping to the
 * angle limits, wheel direction and rounding, the input blockers, the local-player check, and
 * which saved name wins. Angle runs one frame before reading, so the plug-in's Update has applied
 * the stored value.
 */
using System;
using UnityEngine;
using Xunit;

namespace FlashlightFocus.Tests
{
    public class RuleTests
    {
        private static float Angle(Host host)
        {
            host.Frame();
            return host.Fc.spotlight.spotAngle;
        }

        [Fact]
        public void EffectiveAngle_ZeroIsVanilla_StoredIsClamped_SwappedLimitsGiveSameRange()
        {
            using var host = new Host("[2.Focus]\nFocus width = 0\n");
            Assert.Equal(45f, Angle(host));

            host.Set("Focus width", "150");
            // With the default limits of 8 and 120, 150 is clamped to 120 and 3 to 8.
            Assert.Equal(120f, Angle(host));
            host.Set("Focus width", "3");
            Assert.Equal(8f, Angle(host));

            // Limits entered the wrong way round give the same 8 to 120 range.
            host.Set("Narrowest angle", "120");
            host.Set("Widest angle", "8");
            Assert.Equal(8f, Angle(host));
            host.Set("Focus width", "150");
            Assert.Equal(120f, Angle(host));
        }

        [Fact]
        public void Adjust_InvertedWheel_RoundsToOneDecimal_WritesNothingAtALimit()
        {
            using var host = new Host("[2.Focus]\nInvert scroll direction = true\n");
            host.Scroll(1f);
            // Inverted, a notch up widens the beam: 45 + 2.5 = 47.5.
            Assert.Equal(47.5f, Plugin.FocusAngle.Value);

            host.Set("Invert scroll direction", "false");
            host.Set("Focus width", "30.04");
            host.Scroll(1f);
            // 30.04 − 2.5 = 27.54, and rounding to one decimal gives 27.5.
            Assert.Equal(27.5f, Plugin.FocusAngle.Value);

            // Vanilla 45 is the widest angle: wheel down stays at vanilla and keeps the 0 marker.
            host.Set("Focus width", "0");
            host.Set("Widest angle", "45");
            host.Scroll(-1f);
            Assert.Equal(0f, Plugin.FocusAngle.Value);
            Assert.Contains("Widest beam  ·  Scroll to adjust  ·  release E to finish", GUI.Drawn);
        }

        [Fact]
        public void InputAllowed_MenuLevelTextInputMenuPageAndDisableInput_EachBlockBothKeys()
        {
            using var host = new Host();
            // Each blocker is turned on alone, both keys are tried, and the blocker is turned off
            // again before the next one.
            var blockers = new Action<bool>[]
            {
                on => SemiFunc.InMenuLevel = on,
                on => SemiFunc.NoTextInputs = !on,
                on => MenuManager.instance = new MenuManager { currentMenuPage = on ? "page" : null },
                on => GameDirector.instance = new GameDirector { DisableInput = on },
            };
            foreach (var block in blockers)
            {
                block(true);
                host.Scroll(1f);
                host.Press(KeyCode.X);
                Assert.Equal(0f, Plugin.FocusAngle.Value);
                Assert.False(Focus.ManualOff);
                block(false);
            }

            host.Scroll(1f);
            host.Press(KeyCode.X);
            Assert.Equal(42.5f, Plugin.FocusAngle.Value);
            Assert.True(Focus.ManualOff);
        }

        [Fact]
        public void OnlyTheLocalPlayersFlashlightIsTouched()
        {
            using var host = new Host("[2.Focus]\nFocus width = 30\n", local: false);
            Assert.Equal(45f, Angle(host));
            // For another player's flashlight the stored 30 is kept and neither key changes it.
            // The beam stays at vanilla 45 and lit.
            host.Scroll(1f);
            host.Press(KeyCode.X);
            Assert.Equal(30f, Plugin.FocusAngle.Value);
            Assert.Equal(45f, Angle(host));
            Assert.True(host.Fc.spotlight.enabled);
        }

        [Fact]
        public void FindSaved_CurrentNameWinsOverOlderNames_UnreadableValueLeavesDefault()
        {
            // The current name [2.Focus] Focus width = 30 beats FocusAngle = 20 and 聚焦角度 = 25. The
            // unreadable ScrollStep leaves the default step of 2.5.
            using var host = new Host("[2.Focus]\nFocus width = 30\n\n[General]\nFocusAngle = 20\nScrollStep = abc\n\n[2.聚焦]\n聚焦角度 = 25\n");
            Assert.Equal(30f, Plugin.FocusAngle.Value);
            Assert.Equal(2.5f, Plugin.Step.Value);
        }
    }
}
