/*
 * Loads a file written under older names (a flat [General] section with ScrollStep, FocusAngle and
 * ShowHud, plus a Chinese section and key) and checks that each value lands in its current entry
 * and is rewritten only under the current English names.
 */
using Xunit;

namespace FlashlightFocus.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_CarriesOldValuesOverToCurrentNames_AndAppliesStoredAngle()
        {
            using var host = new Host("[General]\nScrollStep = 5\nFocusAngle = 30\nShowHud = false\n\n[2.聚焦]\n最窄角度 = 12\n");

            Assert.Equal(5f, Plugin.Step.Value);
            Assert.Equal(30f, Plugin.FocusAngle.Value);
            Assert.False(Plugin.ShowHud.Value);
            Assert.Equal(12f, Plugin.MinAngle.Value);
            string text = host.ConfigText;
            foreach (var line in new[] { "[2.Focus]", "Wheel step (degrees) = 5", "Focus width = 30", "Narrowest angle = 12", "[1.General]", "Show focus indicator = false" })
                Assert.Contains(line, text);
            foreach (var old in new[] { "[General]", "ScrollStep", "FocusAngle", "ShowHud", "2.聚焦", "最窄角度" })
                Assert.DoesNotContain(old, text);

            // The stored 30 reaches the spotlight after one frame.
            host.Frame();
            Assert.Equal(30f, host.Fc.spotlight.spotAngle);
        }
    }
}
