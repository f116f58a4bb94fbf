/*
 * Drives each feature of the plug-in through the frames a player would cause, then checks the
 * spotlight, the saved file and the texts drawn. Wheel focus, the X toggle, the master switch, the
 * language switch and unloading each get one test on a new Host.
 */
using MenuLib;
using REPOConfig;
using UnityEngine;
using Xunit;

namespace FlashlightFocus.Tests
{
    public class JobTests
    {
        [Fact]
        public void Focus_ScrollWithKeyHeld_NarrowsByStepFromVanilla_SavesAndShowsIt()
        {
            using var host = new Host();
            host.Scroll(1f);

            // The default step is 2.5, so one notch up from the vanilla 45 gives 42.5. That value
            // is saved at once and drawn in the same frame.
            Assert.Equal(42.5f, Plugin.FocusAngle.Value);
            Assert.Contains("Focus width = 42.5", host.ConfigText);
            Assert.Contains("42.5°", GUI.Drawn);
            // The spotlight is read only after a further frame.
            host.Frame();
            Assert.Equal(42.5f, host.Fc.spotlight.spotAngle);

            // Without the focus key held, the wheel changes neither the stored value nor the beam.
            host.Scroll(1f, holdFocusKey: false);
            host.Frame();
            Assert.Equal(42.5f, Plugin.FocusAngle.Value);
            Assert.Equal(42.5f, host.Fc.spotlight.spotAngle);
        }

        [Fact]
        public void Toggle_SwitchesBeamOffAndKeepsItOff_ThenOn_AndIsUnavailableWhileInactive()
        {
            using var host = new Host();
            host.Press(KeyCode.X);
            Assert.Contains("Flashlight OFF", GUI.Drawn);
            // The beam stays off across three frames, although the vanilla Update alone would
            // light it, since the flashlight is still active and On.
            for (int i = 0; i < 3; i++)
            {
                host.Frame();
                Assert.False(host.Fc.spotlight.enabled);
                Assert.False(host.Fc.halo.enabled);
                Assert.False(host.Fc.LightActive);
            }

            host.Press(KeyCode.X);
            Assert.Contains("Flashlight ON", GUI.Drawn);
            Assert.True(host.Fc.spotlight.enabled);

            // While the flashlight is inactive, the key only shows a message and leaves ManualOff
            // unset.
            host.Fc.active = false;
            host.Press(KeyCode.X);
            Assert.Contains("Flashlight is not available right now", GUI.Drawn);
            Assert.False(Focus.ManualOff);
        }

        [Fact]
        public void MasterSwitch_Off_RestoresVanillaAtOnce_On_AppliesStoredAngle()
        {
            using var host = new Host("[2.Focus]\nFocus width = 30\n");
            host.Press(KeyCode.X);
            host.Frame();
            Assert.Equal(30f, host.Fc.spotlight.spotAngle);
            Assert.False(host.Fc.spotlight.enabled);

            // The change applies without a frame, because the stub's Value setter raises
            // SettingChanged at once.
            host.Set("Enable mod", "false");
            Assert.Equal(45f, host.Fc.spotlight.spotAngle);
            Assert.True(host.Fc.spotlight.enabled);

            host.Set("Enable mod", "true");
            host.Frame();
            Assert.Equal(30f, host.Fc.spotlight.spotAngle);
        }

        [Fact]
        public void Language_SwitchRenamesFileKeepsValues_SwitchesTexts_RefreshesOpenMenu_AutoFollowsGame()
        {
            using var host = new Host("[2.Focus]\nFocus width = 30\nWheel step (degrees) = 5\n");
            ConfigMenu.hasPopupMenuOpened = true;
            int closed = MenuAPI.Closed, rebuilt = ConfigMenu.Rebuilt;

            host.Set("Language", "中文");
            string text = host.ConfigText;
            foreach (var line in new[] { "Language = 中文", "[1.常规]", "启用模组 = true", "聚焦按键（按住） = E", "[2.聚焦]", "聚焦角度 = 30", "滚轮步进（度） = 5" })
                Assert.Contains(line, text);
            foreach (var old in new[] { "General", "Focus width", "Wheel step" })
                Assert.DoesNotContain(old, text);

            host.Scroll(1f);
            Assert.Contains("手电筒聚焦", GUI.Drawn);
            // The open menu is not refreshed within 0.12 s of frames after the switch. By 0.17 s
            // it has been, with exactly one close and one rebuild.
            host.Frame(0.1f);
            Assert.Equal((closed, rebuilt), (MenuAPI.Closed, ConfigMenu.Rebuilt));
            host.Frame(0.05f);
            Assert.Equal((closed + 1, rebuilt + 1), (MenuAPI.Closed, ConfigMenu.Rebuilt));

            host.Set("Language", "Auto");
            Assert.Contains("[2.Focus]", host.ConfigText);
            // Under Auto, a game locale of zh-TW turns the file's names Chinese within a 1.1 s
            // frame, while Language itself stays Auto.
            SemiFunc.Locale = "zh-TW";
            host.Frame(1.1f);
            Assert.Contains("[2.聚焦]", host.ConfigText);
            Assert.Contains("Language = Auto", host.ConfigText);
        }

        [Fact]
        public void Unload_RestoresVanillaAngle_LightsBeam_AndRemovesPatch()
        {
            using var host = new Host("[2.Focus]\nFocus width = 30\n");
            host.Press(KeyCode.X);
            host.Frame();
            Assert.False(host.Fc.spotlight.enabled);

            // Unloading restores 45 and lights the beam at once. The next frame no longer applies
            // the stored 30.
            Object.Destroy(host.Plugin.gameObject);
            Assert.Equal(45f, host.Fc.spotlight.spotAngle);
            Assert.True(host.Fc.spotlight.enabled);
            host.Frame();
            Assert.Equal(45f, host.Fc.spotlight.spotAngle);
        }
    }
}
