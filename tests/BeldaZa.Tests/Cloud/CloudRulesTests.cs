/*
 * Tests the cloud library's rules that need no service: path splitting by PathFixer, list and
 * line-ending helpers in StringOps, RRULE parsing and printing by CalendarRecurrenceParser,
 * conversion of Microsoft Graph events and contacts into the common types and back into a patch,
 * the time zone given to a timed Google event, and MIME encoding of a mail message. Each test
 * builds its own inputs. The time zone test changes the process TZ variable and restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorsaRix.JalreZoCloudServices;
using MimeKit;
using Xunit;

namespace BeldaZa.Tests.Cloud
{
    public class CloudRulesTests
    {
        [Fact]
        public void PathFixerStripsSplitsAndRejects()
        {
            // With false, a path deeper than folder/file throws NotImplementedException. With
            // true, as in the last line, "a/b/c" splits at the last slash into ("a/b", "c").
            var pf = new PathFixer(false);
            // Leading and trailing slashes are trimmed, so "/a/" gives "a". A path of only "/"
            // leaves nothing and throws ArgumentException.
            Assert.Equal("a", pf.Strip("/a/", true));
            Assert.Equal(("a", "b.db"), pf.Split("/a/b.db"));
            // A bare file name gets an empty folder part, not null.
            Assert.Equal(("", "b.db"), pf.Split("b.db"));
            Assert.Throws<ArgumentException>(() => pf.Strip("/", true));
            // A trailing double slash, as in "a//", is refused with ArgumentException rather than
            // read as an empty file name.
            Assert.Throws<ArgumentException>(() => pf.Split("a//"));
            Assert.Throws<NotImplementedException>(() => pf.Split("/a/b/c"));
            Assert.Equal(("a/b", "c"), new PathFixer(true).Split("a/b/c"));
        }

        [Fact]
        public void StringOpsListsAndLineEndings()
        {
            // Join then Split drops empty entries: {"x", "", "y"} comes back as {"x", "y"}.
            Assert.Equal(new[] { "x", "y" }, StringOps.Split(StringOps.Join(new[] { "x", "", "y" })));
            // Split of null gives an empty sequence, not null.
            Assert.Empty(StringOps.Split(null));
            // SameContents ignores duplicates and empty strings, so {"a", "a", ""} matches {"a"}.
            // A null list does not match an empty one.
            Assert.True(StringOps.SameContents(new[] { "a", "a", "" }, new[] { "a" }));
            Assert.False(StringOps.SameContents(new[] { "a" }, new[] { "a", "b" }));
            Assert.False(StringOps.SameContents(null, new string[0]));
            // Here "\r\n\r\n" counts the same as a single "\n", so the blank line between a and b
            // makes no difference.
            Assert.True(StringOps.EqualsIgnoringLineEnding("a\r\n\r\nb", "a\nb"));
            // FixLineEnding turns both "\n" and "\r\n" into Environment.NewLine, so Distinct
            // leaves one string.
            Assert.Equal(new[] { "a" + Environment.NewLine + "b" }, new[] { "a\nb", "a\r\nb" }.Select(StringOps.FixLineEnding).Distinct());
        }

        /// <summary>
        /// Each row parses a rule, checks the type and both params, then prints it back to the same
        /// text. For the weekly row, BYDAY=MO,WE becomes "1,3", with Monday counted as 1. The
        /// yearly params are month 12 and day 25, and a daily rule on the five weekdays maps to
        /// WorkDays with no params.
        /// </summary>
        [Theory]
        [InlineData("RRULE:FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE", RecurrenceType.Weekly, "2", "1,3")]
        [InlineData("RRULE:FREQ=YEARLY;BYMONTH=12;BYMONTHDAY=25", RecurrenceType.Yearly, "12", "25")]
        [InlineData("RRULE:FREQ=DAILY;BYDAY=MO,TU,WE,TH,FR", RecurrenceType.WorkDays, null, null)]
        public void RecurrenceRuleRoundTrip(string rule, RecurrenceType type, string p1, string p2)
        {
            var parser = new CalendarRecurrenceParser();
            Frequency f = parser.Parse(new[] { rule });
            Assert.Equal((type, p1, p2), (f.Recurrence, f.RecurrenceParam1, f.RecurrenceParam2));
            Assert.Equal(rule, parser.ToString(f));
        }

        [Fact]
        public void RecurrenceRulesOutsideTheCommonForm()
        {
            var parser = new CalendarRecurrenceParser();
            // No rule lines at all means a one-time event.
            Assert.Equal(RecurrenceType.OneTime, parser.Parse((IEnumerable<string>)null).Recurrence);
            // Rules the common types cannot hold, such as a COUNT limit or an ordinal day like
            // 1MO, fall back to CustomFrequency. More than one line, here an RRULE plus an EXDATE,
            // gives MultipleItems.
            Assert.Equal(RecurrenceType.CustomFrequency, parser.Parse("RRULE:FREQ=MONTHLY;COUNT=3").Recurrence);
            Assert.Equal(RecurrenceType.CustomFrequency, parser.Parse("RRULE:FREQ=WEEKLY;BYDAY=1MO").Recurrence);
            Assert.Equal(RecurrenceType.MultipleItems, parser.Parse(new[] { "RRULE:FREQ=DAILY", "EXDATE:20250102" }).Recurrence);
            // Printing a type with no RRULE form, such as Easter, throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => parser.ToString(new Frequency { Recurrence = RecurrenceType.Easter }));
        }

        [Fact]
        public void MicrosoftEventRecurrenceAndAddressAreRead()
        {
            // A Graph pattern of every 2 weeks on Monday and Wednesday must give the same params
            // as "INTERVAL=2;BYDAY=MO,WE" above. The location text is the address street and city
            // joined by ", ", not the display name.
            var me = new Microsoft.Graph.Event
            {
                Start = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2025-03-03T09:00:00" },
                End = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2025-03-03T10:00:00" },
                Body = new Microsoft.Graph.ItemBody { Content = "" },
                Location = new Microsoft.Graph.Location { DisplayName = "Office", Address = new Microsoft.Graph.PhysicalAddress { Street = "Main St 1", City = "Cluj" } },
                Recurrence = new Microsoft.Graph.PatternedRecurrence { Pattern = new Microsoft.Graph.RecurrencePattern { Type = Microsoft.Graph.RecurrencePatternType.Weekly, Interval = 2, DaysOfWeek = new[] { DayOfWeek.Monday, DayOfWeek.Wednesday } } }
            };
            CommonEvent ce = CommonConverters.FromCloud(me);
            Assert.Equal((RecurrenceType.Weekly, "2", "1,3"), (ce.Frequency.Recurrence, ce.Frequency.RecurrenceParam1, ce.Frequency.RecurrenceParam2));
            Assert.Equal("Main St 1, Cluj", ce.Location);
        }

        [Fact]
        public void MicrosoftContactWithoutListsIsReadAndPatched()
        {
            // The contact has no email list set, and the space in the home phone is dropped when
            // read: "0264 111" becomes "0264111".
            var mc = new Microsoft.Graph.Contact { GivenName = "Ann", HomePhones = new[] { "0264 111" } };
            CommonContact cc = CommonConverters.FromCloud(mc);
            Assert.Equal("0264111", cc.Phone);
            cc.Email = "ann@example.com";
            cc.ImportantDates = "birthday - 1990.11.24";
            // CreateContactPatch must cope with the null email list on the source contact, add the
            // new email, and turn the "birthday - yyyy.MM.dd" line of ImportantDates into the
            // Birthday field.
            Microsoft.Graph.Contact patch = cc.CreateContactPatch(mc);
            Assert.Equal(new[] { "ann@example.com" }, patch.EmailAddresses.Select(x => x.Address));
            Assert.Equal(new DateTime(1990, 11, 24), patch.Birthday?.Date);
        }

        [Fact]
        public void TimedGoogleEventTakesTheLocalZone()
        {
            // .NET on Unix takes the local zone from TZ, and ClearCachedData makes
            // TimeZoneInfo.Local read it again.
            string tz = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Environment.SetEnvironmentVariable("TZ", "America/Phoenix");
                TimeZoneInfo.ClearCachedData();
                // A timed, not all-day, event gets the local zone's IANA id as its Google time
                // zone.
                var ev = new CommonEvent { StartDate = new DateTime(2025, 7, 1, 9, 0, 0), EndDate = new DateTime(2025, 7, 1, 10, 0, 0) };
                Assert.Equal("America/Phoenix", ev.ToGoogleEvent().Start.TimeZone);
            }
            finally
            {
                // Restoring TZ and clearing the cache again keeps the changed zone from reaching
                // other tests.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void MailMessageEncodesWithAttachment()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory("mail").FullName, "report.txt");
            File.WriteAllText(file, "balance 42");
            // To holds several addresses separated by "; ".
            var cmm = new CommonMailMessage { To = "a@example.com; b@example.com", Subject = "Report", Body = "See attached", Attachments = { file } };

            // The result is base64url without padding, so "+", "/" and "=" never appear, and
            // decoding it with Base64Url gives the raw MIME bytes.
            string raw = cmm.ToEncodedString();
            Assert.DoesNotMatch("[+/=]", raw);
            MimeMessage msg = MimeMessage.Load(new MemoryStream(System.Buffers.Text.Base64Url.DecodeFromChars(raw)));
            // The "; "-separated To text becomes two separate mailboxes.
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, msg.To.Mailboxes.Select(x => x.Address));
            Assert.Equal(("Report", "See attached"), (msg.Subject, msg.TextBody.Trim()));
            // Exactly one attachment is kept, under the file's bare name, and its decoded content
            // matches the bytes written.
            var part = (MimePart)msg.Attachments.Single();
            var content = new MemoryStream();
            part.Content.DecodeTo(content);
            Assert.Equal(("report.txt", "balance 42"), (part.FileName, System.Text.Encoding.UTF8.GetString(content.ToArray())));
        }
    }
}
