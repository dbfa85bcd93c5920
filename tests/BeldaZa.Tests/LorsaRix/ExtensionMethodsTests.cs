/*
 * Tests helpers in ExtensionMethods: reducing text for comparison, reading object properties into
 * a dictionary by key, Pascal casing, flattening exception messages, making temp folders, and
 * checking file names, paths and whether two paths name the same file. The path checks are built
 * from the temp folder and MaxFilenameLength, so they hold on both Windows and Unix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class ExtensionMethodsTests
    {
        [Fact]
        public void ReduceTextLowersAndStripsPunctuationSpacesAndAccents()
        {
            // Accents are removed, letters lowered, punctuation dropped and runs of spaces
            // collapsed, with none left at the ends: "  Héllo,   Wörld! " becomes "hello world".
            Assert.Equal("hello world", "  Héllo,   Wörld! ".ReduceText());
        }

        [Fact]
        public void DSODBReadsPropertiesNamedByKeys()
        {
            var row = new { UserId = 7, Name = "a" };
            // A key's leading "@" is ignored and its case need not match, so "@userId" reads
            // UserId. The dictionary uses the property names as keys, not the keys passed in.
            Assert.Equal(new Dictionary<string, object> { ["UserId"] = 7, ["Name"] = "a" }, ExtensionMethods.DSODB(row, "@userId", "name"));
        }

        [Theory]
        [InlineData("my_file name", false, "MyFileName")]
        [InlineData("my_File", true, "My_File")] // an uppercase letter after '_' is kept as it is
        public void PascalCase(string text, bool keepUpper, string expected)
        {
            Assert.Equal(expected, text.PascalCase(keepUpper));
        }

        [Fact]
        public void GetFullMessageListsInnerMessages()
        {
            Assert.Equal("A", new Exception("A").GetFullMessage());
            // With inner exceptions, each message is followed by a new line; a lone exception's
            // message has none.
            Assert.Equal("A" + Environment.NewLine + "B" + Environment.NewLine, new Exception("A", new Exception("B")).GetFullMessage());
        }

        [Fact]
        public void CreateTempDirMakesANewEmptyFolder()
        {
            var d1 = ExtensionMethods.CreateTempDir();
            var d2 = ExtensionMethods.CreateTempDir();
            try
            {
                Assert.NotEqual(d1, d2);
                Assert.True(Directory.Exists(d1));
                Assert.Empty(Directory.GetFileSystemEntries(d1));
                // The path ends with the separator, so a file name can be appended directly.
                Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), d1);
            }
            finally { Directory.Delete(d1); Directory.Delete(d2); }
        }

        [Fact]
        public void FileAndPathChecks()
        {
            var tmp = Path.GetTempPath();
            Assert.True(ExtensionMethods.IsValidFilename("report.txt"));
            Assert.False(ExtensionMethods.IsValidFilename(null));
            Assert.False(ExtensionMethods.IsValidFilename("a\0b"));
            Assert.False(ExtensionMethods.IsValidFilename("dir" + Path.DirectorySeparatorChar + "a.txt"));
            // A name of exactly MaxFilenameLength is accepted and one character more is refused,
            // as are null, a NUL character or a directory separator.
            Assert.True(ExtensionMethods.IsValidFilename(new string('a', ExtensionMethods.MaxFilenameLength)));
            Assert.False(ExtensionMethods.IsValidFilename(new string('a', ExtensionMethods.MaxFilenameLength + 1)));

            Assert.True(ExtensionMethods.IsValidPath(Path.Combine(tmp, "sub", "a.txt")));
            // One part longer than MaxFilenameLength makes the whole path invalid, even right
            // under the root.
            Assert.False(ExtensionMethods.IsValidPath(Path.Combine(tmp, new string('a', ExtensionMethods.MaxFilenameLength + 1))));
            Assert.False(ExtensionMethods.IsValidPath("a\0b"));
            var root = Path.GetPathRoot(tmp);
            Assert.True(ExtensionMethods.IsValidPath(root));
            Assert.False(ExtensionMethods.IsValidPath(root + new string('a', ExtensionMethods.MaxFilenameLength + 1)));

            var f = Path.Combine(tmp, "x", "a.txt");
            // Paths are normalized before comparing, so "x/y/../a.txt" matches "x/a.txt", and
            // neither file has to exist.
            Assert.True(ExtensionMethods.AreFilesTheSame(f, Path.Combine(tmp, "x", "y", "..", "a.txt")));
            Assert.False(ExtensionMethods.AreFilesTheSame(f, Path.Combine(tmp, "x", "b.txt")));
            // Case matters only where the file system is case-sensitive, and a null path matches
            // nothing.
            Assert.Equal(!ExtensionMethods.IsCaseSensitiveFileSystem, ExtensionMethods.AreFilesTheSame(f, f.ToUpperInvariant()));
            Assert.False(ExtensionMethods.AreFilesTheSame(f, null));
        }
    }
}
