/*
 * Tests SettingsHandler, which loads a settings object from a file of Name=value lines when it is
 * built and writes it back on Save. A missing file leaves the class defaults in place. A value
 * that won't convert is either logged while the other values still load, or thrown, depending on
 * the constructor's second argument.
 */
using System;
using System.IO;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class SettingsHandlerTests : AlertsSandbox
    {
        public class Settings
        {
            public string Theme { get; set; } = "Light";
            public int Size { get; set; } = 1;
        }

        [Fact]
        public void SaveThenLoadKeepsValuesAndAMissingFileGivesDefaults()
        {
            var path = Path.Combine(Dir, "company", "Common.ini");
            var h = new SettingsHandler<Settings>(path, false);
            Assert.Equal(("Light", 1), (h.Settings.Theme, h.Settings.Size));

            h.Settings.Theme = "Dark";
            h.Settings.Size = 3;
            Assert.True(h.Save(false)); // creates the folder

            var loaded = new SettingsHandler<Settings>(path, false).Settings;
            Assert.Equal(("Dark", 3), (loaded.Theme, loaded.Size));
        }

        [Fact]
        public void BadValueIsLoggedOrThrownAsAsked()
        {
            var path = Path.Combine(Dir, "bad.ini");
            // "big" can't be read as an int for Size, while Theme parses fine.
            File.WriteAllLines(path, new[] { "Theme=Blue", "Size=big" });
            Assert.Equal("Blue", new SettingsHandler<Settings>(path, false).Settings.Theme);
            Assert.Contains("Error loading settings", LogText);
            // Passing true makes the conversion failure surface as FormatException.
            Assert.Throws<FormatException>(() => new SettingsHandler<Settings>(path, true));
        }
    }
}
