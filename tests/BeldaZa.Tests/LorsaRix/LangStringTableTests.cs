/*
 * Tests a per-language string table read from files named after the executable and a language
 * code. The constructor writes an English file full of edge-case lines, a one-entry German file
 * and a file whose code is no culture. It then points the shared instance at this folder and
 * language again, because GetInstance hands back the same object to every test. A lookup returns
 * the key itself when it is absent, and setting Language reloads the file, lower-cases the code
 * and falls back when no file exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class LangStringTableTests : AlertsSandbox
    {
        readonly LangStringTable table;

        public LangStringTableTests()
        {
            var exe = AppInfo.Current.ExeName; // files are named <ExeName>.<code>.txt
            // Only the first "=" splits a line, so "sum" maps to "a = b" trimmed. Lines starting
            // with "#", lines with an empty value and lines with no "=" add no key, and the later
            // "dup" wins.
            File.WriteAllLines(Path.Combine(Dir, exe + ".en.txt"), new[] {
                "# comment = not a key", "hello = Hello World", "  sum = a = b  ", "empty =", "no equals sign", "dup = 1", "dup = 2" });
            File.WriteAllLines(Path.Combine(Dir, exe + ".de.txt"), new[] { "hello = Hallo Welt" });
            File.WriteAllText(Path.Combine(Dir, exe + ".xx.txt"), ""); // no such culture
            table = LangStringTable.GetInstance("en", Dir); // a singleton: point it at this folder again
            table.LanguageFilesDirectory = Dir;
            table.Language = "en";
        }

        [Fact]
        public void ReadsKeyValueLinesAndReturnsTheKeyWhenMissing()
        {
            Assert.Equal("Hello World", table["hello"]);
            Assert.Equal("a = b", table["sum"]);
            Assert.Equal("2", table["dup"]);
            Assert.False(table.Exists("# comment"));
            Assert.False(table.Exists("empty"));
            Assert.False(table.Exists("no equals sign"));
            Assert.Equal("missing", table["missing"]);
        }

        [Fact]
        public void SwitchingLanguageReloadsAndFallsBack()
        {
            // "DE" is stored as "de". A key the German file lacks returns the key itself, not the
            // English text.
            table.Language = "DE";
            Assert.Equal(("de", "Hallo Welt", "sum"), (table.Language, table["hello"], table["sum"]));
            // A three-letter code is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => table.Language = "deu");

            var ui = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
                table.Language = "fr"; // no file: the UI language, else English
                Assert.Equal("de", table.Language);
                CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
                table.Language = "fr";
                Assert.Equal("en", table.Language);
            }
            finally { CultureInfo.CurrentUICulture = ui; }

            // Only codes that have a file and name a real culture are listed, so "xx" is left out.
            Assert.Equal(new[] { "de", "en" }, table.GetAvailableLanguages().Select(l => l.Code).OrderBy(c => c));
            File.Delete(Path.Combine(Dir, AppInfo.Current.ExeName + ".en.txt"));
            // With no English file left, asking for English throws instead of falling back.
            Assert.Throws<FileNotFoundException>(() => table.Language = "en");
        }
    }
}
