/*
 * Tests text helpers. An edit-distance metric counts a swap of neighbours as one edit. A
 * line-ending tool detects, converts, splits and joins text. A command-line parser separates flags
 * from a trailing argument, and a regex wrapper keeps the groups of its last match. Each test pins
 * behaviour at edges such as empty strings, mixed endings and null input.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LorsaRix.MelveRio;
using Xunit;
using EOL = LorsaRix.MelveRio.EndOfLineProcessor.EOL;
using SplitBy = LorsaRix.MelveRio.EndOfLineProcessor.SplitBy;

namespace BeldaZa.Tests.LorsaRix
{
    public class DamerauLevensteinMetricTests
    {
        [Theory]
        [InlineData("kitten", "sitting", false, 3)]
        [InlineData("abcd", "abdc", false, 1)] // a swap of neighbours costs one
        [InlineData("abc", "abc", false, 0)]
        [InlineData("", "abc", false, 3)]
        [InlineData("ABC", "abd", true, 1)]
        public void DistanceCountsEditsBothWaysAndFromSaved(string a, string b, bool ignoreCase, int expected)
        {
            var m = new DamerauLevensteinMetric(2); // longer strings grow the rows
            // "kitten" to "sitting" costs 3: k to s, e to i, and an added g.
            Assert.Equal(expected, m.GetDistance(a, b, ignoreCase));
            Assert.Equal(expected, m.GetDistance(b, a, ignoreCase));
            // SetSaved keeps one side and its case mode, and the distance from it must match the
            // two-argument call.
            m.SetSaved(a, ignoreCase);
            Assert.Equal(expected, m.GetDistanceFromSaved(b));
        }

        [Fact]
        public void RelativeDistanceIsPerCharOfTheShorterString()
        {
            var m = new DamerauLevensteinMetric();
            // One substitution over the shorter length of 4 gives 0.25. "abcdef" against "abcd" is
            // 2 deletions over 4, giving 0.5. An empty shorter string gives MaxValue instead of a
            // division by zero.
            Assert.Equal(0.25, m.GetRelativeDistance("abcd", "abce"));
            Assert.Equal(0.5, m.GetRelativeDistance("abcdef", "abcd"));
            Assert.Equal(double.MaxValue, m.GetRelativeDistance("", "abc"));
            m.SetSaved("abcd");
            Assert.Equal(0.25, m.GetRelativeDistanceFromSaved("abce"));
        }
    }

    public class EndOfLineProcessorTests
    {
        [Theory]
        [InlineData("a\r\nb", EOL.Windows)]
        [InlineData("a\nb", EOL.Unix)]
        [InlineData("a\rb", EOL.Macintosh)]
        [InlineData("a\r\nb\nc", EOL.Mixed)]
        [InlineData("abc", EOL.NA)]
        [InlineData(" \n ", EOL.NA)]
        public void DetectsLineEnding(string text, EOL expected)
        {
            Assert.Equal(expected, new EndOfLineProcessor(text).Eol);
        }

        [Fact]
        public void ConvertsMixedToo()
        {
            // The trailing break is kept and converted like the others.
            Assert.Equal("a\nb\n", new EndOfLineProcessor("a\r\nb\r\n").ConvertTo(EOL.Unix).Text);
            // Each of "\r\n", "\n" and "\r" in mixed input becomes "\r\n".
            Assert.Equal("a\r\nb\r\nc\r\n", new EndOfLineProcessor("a\r\nb\nc\r").ConvertTo(EOL.Windows).Text);
            // A lone "\r" followed by "\r\n" counts as two breaks, giving two "\n".
            Assert.Equal("a\n\nb", new EndOfLineProcessor("a\r\r\nb").ConvertTo(EOL.Unix).Text);
            Assert.Equal("a\r\rb", new EndOfLineProcessor("a\r\n\nb").ConvertTo(EOL.Macintosh).Text);
        }

        [Fact]
        public void SplitsByLineParagraphAndWord()
        {
            var p = new EndOfLineProcessor("l1\nl2\n \t\nl3");
            // A line holding only whitespace is kept as its own line.
            Assert.Equal(new[] { "l1", "l2", " \t", "l3" }, p.Split(SplitBy.Line));
            Assert.Equal(new[] { "l1\nl2", "l3" }, p.Split(SplitBy.Paragraph)); // blank lines part paragraphs
            // Punctuation splits words, so the final "!" leaves an empty last item.
            Assert.Equal(new[] { "Hello", "world", "" }, new EndOfLineProcessor("Hello, world!").Split(SplitBy.Word));
            // Splitting mixed endings by line is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new EndOfLineProcessor("a\r\nb\n").Split(SplitBy.Line));
        }

        [Fact]
        public void JoinsLinesWithTheRequestedEnding()
        {
            var lines = new[] { "a", "b\r\nc" };
            // Breaks inside an item are converted too, and every item ends with the ending,
            // including the last.
            Assert.Equal("a\nb\nc\n", new EndOfLineProcessor(lines, EOL.Unix).Text);
            // A paragraph join ends each item with a blank line: "a" plus two breaks, then
            // "b\r\nc" plus two.
            Assert.Equal("a\r\n\r\nb\r\nc\r\n\r\n", new EndOfLineProcessor(lines, EOL.Windows, SplitBy.Paragraph).Text);
            // A word join ends each item with a space, while the item's own break becomes "\n",
            // giving "a b\nc ".
            Assert.Equal("a b\nc ", new EndOfLineProcessor(lines, EOL.Unix, SplitBy.Word).Text);
            // With no ending given, joined text uses the local line ending.
            Assert.Equal(EndOfLineProcessor.GetLocalLineEnding(), new EndOfLineProcessor(lines).Eol);
            // Null lines split into a single empty paragraph.
            Assert.Equal(new[] { "" }, new EndOfLineProcessor((string[])null, EOL.Unix).Split(SplitBy.Paragraph));
        }
    }

    public class CommandLineParserTests
    {
        [Theory]
        [InlineData("\"C:\\Path to\\app.exe\" -arg=value /Long \"main value\"", "main value")]
        [InlineData("-arg=value -Long  main", "main")]
        [InlineData("-arg=value -Long", "")]
        public void FlagsThenArgument(string line, string argument)
        {
            // Tokens starting with "-" or "/" are flags, with "=" giving a value and a bare flag
            // an empty one. The argument is the last other token with its quotes removed, or empty
            // when there is none. In the first case the quoted path is such a token but not the
            // last.
            var p = new CommandLineParser(line);
            Assert.True(p.IsValid);
            Assert.Equal(new Dictionary<string, string> { ["arg"] = "value", ["Long"] = "" }, p.Flags);
            Assert.Equal(argument, p.Argument);
            // The indexer returns null for a key it lacks, and keys match case-sensitively by
            // default.
            Assert.Null(p["long"]); // case sensitive by default
        }

        [Fact]
        public void CaseInsensitiveKeysAndEmptyLine()
        {
            // false turns on case-insensitive keys.
            var p = new CommandLineParser("-Key=V path", false);
            Assert.Equal("V", p["KEY"]);
            Assert.True(p.HasFlag("key"));
            Assert.Empty(new CommandLineParser(null).Flags);
        }
    }

    public class RegexCapturesTests
    {
        [Fact]
        public void IndexGivesGroupsOfTheLastMatch()
        {
            var rc = new RegexCaptures(@"^(\w+)=(\w*)$", RegexOptions.IgnoreCase);
            Assert.True(rc.Match("key=val"));
            // Index 0 is the first capture group, not the whole match, and an index past the
            // groups gives null.
            Assert.Equal(("key", "val", null), (rc[0], rc[1], rc[2]));
            // A failed match clears the groups kept from the previous one.
            Assert.False(rc.Match("no match"));
            Assert.False(rc.IsMatched);
            Assert.Null(rc[0]);
            // ExtractOne returns the first group: "[^=]+" stops before the equals signs, giving
            // "QUI", and no match gives null.
            Assert.Equal("QUI", RegexCaptures.ExtractOne("^([^=]+)=*$", "QUI=="));
            Assert.Null(RegexCaptures.ExtractOne("^(x)$", "y"));
        }
    }
}
