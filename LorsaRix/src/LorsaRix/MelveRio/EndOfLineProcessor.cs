/*
 * Detects which line-ending style a text uses, converts text between styles, and splits it into
 * words, lines or paragraphs. Text and Eol are fixed at construction, BuildRegexp prepares the
 * line and paragraph regexes for that style, and ConvertTo returns a new instance. The detection
 * regexes use lookarounds, so a \r\n pair counts only as Windows and never as a lone \r or \n.
 * Mixed text must be converted before it can be split by line or paragraph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LorsaRix.MelveRio
{
    public class EndOfLineProcessor
    {
        /// <summary>
        /// NA means no ending was detected; Mixed means more than one style was found in the same
        /// text.
        /// </summary>
        public enum EOL
        {
            NA,
            Windows,
            Unix,
            Macintosh,
            Mixed
        }

        public enum SplitBy
        {
            Word,
            Line,
            Paragraph
        }

        /// <summary>
        /// EolPatterns holds regex sources for building split regexes, while EolValues holds the
        /// literal characters that get inserted. Neither has entries for NA or Mixed, so lookups
        /// for those fail.
        /// </summary>
        private static readonly Dictionary<EOL, string> EolPatterns = new Dictionary<EOL, string>
        {
            [EOL.Windows] = @"\r\n",
            [EOL.Unix] = @"\n",
            [EOL.Macintosh] = @"\r"
        };

        private static readonly Dictionary<EOL, string> EolValues = new Dictionary<EOL, string>
        {
            [EOL.Windows] = "\r\n",
            [EOL.Unix] = "\n",
            [EOL.Macintosh] = "\r"
        };

        public string Text { get; }
        public EOL Eol { get; }

        /// <summary>
        /// Both are null when Eol is NA or Mixed.
        /// </summary>
        private Regex _lineSplit;
        private Regex _parSplit;

        private readonly Regex _isWindows = new Regex(@"\r\n");
        /// <summary>
        /// Matches \n only when no \r comes before it; _isMac matches \r only when no \n follows
        /// it.
        /// </summary>
        private readonly Regex _isUnix = new Regex(@"(?<!\r)\n");
        private readonly Regex _isMac = new Regex(@"\r(?!\n)");
        /// <summary>
        /// Splits on runs of non-word characters, so "hi, there" gives "hi" and "there".
        /// </summary>
        private readonly Regex _wordSplit = new Regex(@"\W+");

        /// <summary>
        /// Null becomes "". Whitespace-only text such as "\n" skips detection, so it stays NA and
        /// BuildRegexp is never called. For "a\r\nb\n", Windows is found first, then the lone \n
        /// turns the result into Mixed.
        /// </summary>
        public EndOfLineProcessor(string s)
        {
            Text = s ?? "";
            Eol = EOL.NA;

            if (!string.IsNullOrWhiteSpace(Text)) {
                if (_isWindows.IsMatch(Text))
                { Eol = EOL.Windows; }

                if (_isUnix.IsMatch(Text))
                { Eol = Eol == EOL.NA ? EOL.Unix : EOL.Mixed; }

                if (_isMac.IsMatch(Text))
                { Eol = Eol == EOL.NA ? EOL.Macintosh : EOL.Mixed; }

                BuildRegexp();
            }
        }

        /// <summary>For line or paragraph endings with mixed input</summary>
        /// <param name="sl">string lines</param>
        /// <param name="eol">if NA, system value will be used, default NA</param>
        /// <param name="splitBy">splitBy, or default Line</param>
        public EndOfLineProcessor(IEnumerable<string> sl, EOL eol = EOL.NA, SplitBy splitBy = SplitBy.Line)
        {
            // NA resolves to the platform ending. Passing Mixed throws below, unless sl is null.
            Eol = eol == EOL.NA ? GetLocalLineEnding() : eol;
            BuildRegexp();

            if (sl == null) {
                Text = "";
            }
            else {
                if (!EolValues.TryGetValue(Eol, out string splitter))
                {
                    throw new NotImplementedException($"Invalid option: {Eol}");
                }

                switch (splitBy)
                {
                    case SplitBy.Word:
                        splitter = " ";
                        break;

                    case SplitBy.Paragraph:
                        // For Paragraph the ending is doubled, for example "\n\n" for Unix.
                        splitter += splitter;
                        break;
                }

                var builder = new StringBuilder();

                foreach (string line in sl)
                {
                    // Each line is normalized to Eol, and the separator follows every line,
                    // including the last: ["a","b"] with Unix and Line gives "a\nb\n". With Word,
                    // Eol keeps the chosen style even though the separators are spaces.
                    builder.Append(CleanEol(line, Eol) + splitter);
                }

                Text = builder.ToString();
            }
        }

        /// <summary>
        /// Trusts the given label and runs no detection.
        /// </summary>
        private EndOfLineProcessor(string str, EOL eol)
        {
            Text = str;
            Eol = eol;

            BuildRegexp();
        }

        private void BuildRegexp()
        {
            if (EolPatterns.TryGetValue(Eol, out string patternStr))
            {
                _lineSplit = new Regex(patternStr);
                // Matches one ending followed by one or more further endings, each of which may be
                // preceded by whitespace; for Unix, "a\n  \nb" splits into "a" and "b".
                _parSplit = new Regex(patternStr + @"(?:[\s\t]*" + patternStr + @")+");
            }
            else
            {
                _lineSplit = _parSplit = null;
            }
        }

        private string CleanEol(string s, EOL requestedEol)
        {
            if (EolValues.TryGetValue(requestedEol, out string value))
            {
                switch (requestedEol)
                {
                    case EOL.Windows:
                        // Lone \r becomes \r\n first; the \n it creates has \r before it, so
                        // _isUnix leaves it alone.
                        return _isUnix.Replace(_isMac.Replace(s, value), value);

                    // Lone endings are replaced first, so no new \r\n pair is left behind.
                    case EOL.Unix:
                        return _isWindows.Replace(_isMac.Replace(s, value), value);

                    case EOL.Macintosh:
                        return _isWindows.Replace(_isUnix.Replace(s, value), value);
                }
            }

            throw new NotImplementedException($"Invalid option: {requestedEol}");
        }

        /// <summary>
        /// Compares Environment.NewLine with EolValues; when nothing matches, the default pair's
        /// key, NA, is returned.
        /// </summary>
        public static EOL GetLocalLineEnding() { return EolValues.SingleOrDefault( x => string.Equals(Environment.NewLine, x.Value)).Key; }

        public EndOfLineProcessor ConvertTo(EOL requestedEol)
        {
            // NA text is relabelled when no concrete style is requested.
            if (requestedEol == Eol || Eol == EOL.NA && !EolValues.ContainsKey(requestedEol)) {
                return new EndOfLineProcessor(Text, requestedEol);
            }

            // Whitespace-only NA text may still hold endings of any style.
            if (Eol == EOL.Mixed || Eol == EOL.NA) {
                return new EndOfLineProcessor(CleanEol(Text, requestedEol), requestedEol);
            }

            // Single-style text has every ending swapped; Unix "a\nb" converted to Windows gives
            // "a\r\nb". Requesting NA or Mixed from a concrete style throws below.
            if (EolValues.TryGetValue(requestedEol, out string value)) {
                return new EndOfLineProcessor(_lineSplit.Replace(Text, value), requestedEol);
            }

            throw new NotImplementedException($"Invalid option: {requestedEol}");
        }

        public EndOfLineProcessor ConvertToLocal() { return ConvertTo(GetLocalLineEnding()); }

        /// <summary>
        /// Word splitting ignores Eol. Regex.Split keeps an empty last element when the text ends
        /// with an ending: "a\nb\n" split by Line gives "a", "b" and "".
        /// </summary>
        public string[] Split(SplitBy splitBy)
        {
            Regex reg;

            if (splitBy == SplitBy.Word)
            {
                reg = _wordSplit;
            }
            else
            {
                switch (Eol)
                {
                    case EOL.NA:
                        // Text with no detected ending is returned as a single element.
                        return new[] { Text };

                    case EOL.Windows:
                    case EOL.Unix:
                    case EOL.Macintosh:
                        reg = splitBy == SplitBy.Line ? _lineSplit : _parSplit;
                        break;

                    case EOL.Mixed:
                        throw new ArgumentException("The given string has mixed line ending, convert it first");

                    default:
                        throw new NotImplementedException($"Unknown case: {Eol}");
                }
            }

            return reg.Split(Text);
        }
    }
}
