/*
 * Tests a bounded string history kept newest first. Adding an existing value moves it to the front
 * instead of duplicating it, a full history drops its oldest entry, and the list round-trips
 * through an XML file. The helper pauses before each add so every entry gets a later date than the
 * one before, and the ordering checks depend on that.
 */
using System.IO;
using System.Threading;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class HistoryTests : AlertsSandbox
    {
        static void Add(History h, params string[] values)
        {
            foreach (var v in values)
            {
                Thread.Sleep(2); // distinct dates
                h.Add(v);
            }
        }

        [Fact]
        public void AddTouchesExistingAndEvictsTheOldestAtMaxSize()
        {
            // AutoSave off keeps this test in memory, which is why no file exists at the end.
            var h = new History(Path.Combine(Dir, "h.xml"), 3) { AutoSave = false };
            // Re-adding "a" after a, b, c moves it to the front, so newest first reads a, c, b.
            Add(h, "a", "b", "c", "a");
            Assert.Equal(new[] { "a", "c", "b" }, h.GetValues());

            // The history is full at three, so adding "d" drops "b", the oldest.
            Add(h, "d");
            Assert.Equal(new[] { "d", "a", "c" }, h.GetValues());
            Assert.False(h.Contains("b"));

            Thread.Sleep(2);
            // Touch returns whether the value was present and makes it newest, leaving "a" as the
            // oldest.
            Assert.True(h.Touch("c"));
            Assert.False(h.Touch("x"));
            Assert.Equal("c", h.Newest);
            Assert.Equal("a", h.Oldest);
            Assert.False(File.Exists(h.Path));

            h.MaxSize = 1; // shrinking keeps the newest
            Assert.Equal(new[] { "c" }, h.GetValues());
        }

        [Fact]
        public void SaveAndLoadKeepValuesOrderAndSize()
        {
            var path = Path.Combine(Dir, "sub", "h.xml");
            var h = new History(path, 5);
            Add(h, "one", "two", "three"); // AutoSave writes, creating the folder
            // The loaded copy lacks "two", so Remove also saves while AutoSave is on.
            h.Remove("two");

            // Load restores the order, the maximum size of 5 and the file path.
            var loaded = History.Load(path);
            Assert.Equal(new[] { "three", "one" }, loaded.GetValues());
            Assert.Equal(5, loaded.MaxSize);
            Assert.Equal(path, loaded.Path);
        }

        [Fact]
        public void MissingOrBrokenFileLoadsEmptyAndABadPathDoesNotSave()
        {
            var path = Path.Combine(Dir, "broken.xml");
            // A missing file gives an empty history rather than an error.
            Assert.Equal(0, History.Load(path).Size);
            File.WriteAllText(path, "<not history");
            var h = History.Load(path);
            Assert.Equal(0, h.Size);
            // A file that won't parse falls back to the shared default maximum size.
            Assert.Equal(History<string>.DefaultMaxSize, h.MaxSize);
            Assert.Null(h.Newest);
            // Saving to the drive root reports false instead of throwing.
            Assert.False(h.Save(Path.GetPathRoot(Dir)));
        }
    }
}
