/*
 * Checks three parts of ColourAndLevel: the string round trip, the adjusted-brightness arithmetic,
 * and the values and event order of SetFrom.
 */
using System.Collections.Generic;
using Xunit;

namespace Lightbox.Tests
{
    // Presets and filter positions are stored as ColourAndLevel strings and matched by them.
    public class ColourAndLevelTests
    {
        [Fact]
        public void StringRoundTripKeepsTheLevelsAndTakesTheAdjustmentFromTheArgument()
        {
            var stored = new ColourAndLevel { RedLevel = 100, GreenLevel = 40, BlueLevel = 7, BrightnessLevel = 63, AdjustmentLevel = 80 };

            var text = stored.ToString();
            // Passes 55 instead of the stored 80 to show that the adjustment comes from the
            // argument and not from the text.
            var loaded = ColourAndLevel.FromString(text, 55);

            Assert.DoesNotContain("=", text);
            Assert.Equal(text, loaded.ToString());
            Assert.Equal(55, loaded.AdjustmentLevel);
        }

        [Fact]
        public void AdjustedBrightnessScalesTheLevelByTheAdjustment()
        {
            // Traces as 60 * 50 / 100 = 30.
            Assert.Equal(30, ColourAndLevel.FromString("50,50,50,60", 50).AdjustedBrightnessLevel);
        }

        [Fact]
        public void SetFromCopiesEveryValueAndRaisesEachChange()
        {
            var target = new ColourAndLevel();
            var changed = new List<string>();
            target.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            target.SetFrom(ColourAndLevel.FromString("10,20,30,40", 90));

            Assert.Equal("10,20,30,40", target.ToString());
            Assert.Equal(90, target.AdjustmentLevel);
            // Pins the order in which SetFrom assigns, so reordering its assignments fails this
            // test.
            Assert.Equal(new[] { "RedLevel", "GreenLevel", "BlueLevel", "BrightnessLevel", "AdjustmentLevel" }, changed);
        }
    }
}
