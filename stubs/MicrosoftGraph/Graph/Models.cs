// Stand-in for the old Microsoft Graph request-builder SDK (Microsoft.Graph v1-v3, not served): the models the cloud
// library reads and writes. The drive item's file facet is FileFacet (a type named File would clash with System.IO.File).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }

        /// <summary>Fills what the service always returns (empty lists, body, times) on a read.</summary>
        internal virtual void Complete() { }

        /// <summary>Sets the times the service keeps itself on a write.</summary>
        internal virtual void Stamp(DateTimeOffset now, bool created) { }
    }

    #region Calendar
    public class Calendar : Entity { public string Name { get; set; } }

    /// <summary>
    /// Event does not override Stamp, so on a write CreatedDateTime and LastModifiedDateTime keep
    /// whatever the caller sent, and WebLink is never filled in. The service sets both times and
    /// returns a web link itself.
    /// </summary>
    public class Event : Entity
    {
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
        public DateTimeOffset? OriginalStart { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public bool? IsAllDay { get; set; }
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public EventType? Type { get; set; }
        public FreeBusyStatus? ShowAs { get; set; }
        public Location Location { get; set; }
        public string WebLink { get; set; }
        public Importance? Importance { get; set; }
        public PatternedRecurrence Recurrence { get; set; }

        internal override void Complete()
        {
            Body ??= new ItemBody { Content = "", ContentType = BodyType.Text };
            Start ??= new DateTimeTimeZone { DateTime = (CreatedDateTime ?? DateTimeOffset.UtcNow).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), TimeZone = "UTC" };
            End ??= Start;
        }
    }

    public class DateTimeTimeZone { public string DateTime { get; set; } public string TimeZone { get; set; } }

    public enum EventType { SingleInstance, Occurrence, Exception, SeriesMaster }

    public enum FreeBusyStatus { Free, Tentative, Busy, Oof, WorkingElsewhere, Unknown }

    public enum Importance { Low, Normal, High }

    public class Location { public string DisplayName { get; set; } public PhysicalAddress Address { get; set; } }

    public class PatternedRecurrence { public RecurrencePattern Pattern { get; set; } }

    public enum RecurrencePatternType { Daily, Weekly, AbsoluteMonthly, RelativeMonthly, AbsoluteYearly, RelativeYearly }

    public enum WeekIndex { First, Second, Third, Fourth, Last }

    public class RecurrencePattern
    {
        public RecurrencePatternType? Type { get; set; }
        public int? Interval { get; set; }
        public int? Month { get; set; }
        public int? DayOfMonth { get; set; }
        public IEnumerable<System.DayOfWeek> DaysOfWeek { get; set; }
        public WeekIndex? Index { get; set; }
    }
    #endregion

    #region Contact
    public class Contact : Entity
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Initials { get; set; }
        public string NickName { get; set; }
        public string MobilePhone { get; set; }
        public string Profession { get; set; }
        public string CompanyName { get; set; }
        public IEnumerable<EmailAddress> EmailAddresses { get; set; }
        public IEnumerable<string> HomePhones { get; set; }
        public IEnumerable<string> BusinessPhones { get; set; }
        public IEnumerable<string> ImAddresses { get; set; }
        public PhysicalAddress HomeAddress { get; set; }
        public PhysicalAddress BusinessAddress { get; set; }
        public PhysicalAddress OtherAddress { get; set; }
        public DateTimeOffset? Birthday { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }

        internal override void Complete()
        {
            EmailAddresses ??= new List<EmailAddress>();
            HomePhones ??= new List<string>();
            BusinessPhones ??= new List<string>();
            ImAddresses ??= new List<string>();
        }

        internal override void Stamp(DateTimeOffset now, bool created)
        {
            if (created)
                CreatedDateTime = now;
            LastModifiedDateTime = now;
        }
    }

    public class PhysicalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
    }

    public class EmailAddress { public string Address { get; set; } }
    #endregion

    #region Mail
    public class Message : Entity
    {
        public ItemBody Body { get; set; }
        public string Subject { get; set; }
        public IEnumerable<Recipient> ToRecipients { get; set; }
        public IEnumerable<Recipient> CcRecipients { get; set; }
        public IEnumerable<Recipient> BccRecipients { get; set; }
        public MessageAttachmentsCollectionPage Attachments { get; set; }
    }

    public class Recipient { public EmailAddress EmailAddress { get; set; } }

    public class ItemBody { public string Content { get; set; } public BodyType? ContentType { get; set; } }

    public enum BodyType { Text, Html }

    public class MessageAttachmentsCollectionPage : List<Attachment> { }

    public class Attachment : Entity
    {
        public string ODataType { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
    }

    /// <summary>
    /// There is no constructor here, so ODataType stays null unless the caller sets it. The SDK's
    /// FileAttachment constructor fills ODataType with the file-attachment type name.
    /// </summary>
    public class FileAttachment : Attachment
    {
        public byte[] ContentBytes { get; set; }
        public string ContentId { get; set; }
    }
    #endregion

    #region Drive
    public class DriveItem : Entity
    {
        public string Name { get; set; }
        public ItemReference ParentReference { get; set; }
        public Folder Folder { get; set; }
        public FileFacet File { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public long? Size { get; set; }
        public string WebUrl { get; set; }
    }

    public class ItemReference { public string Path { get; set; } }

    public class Folder { public int? ChildCount { get; set; } }

    public class FileFacet { public Hashes Hashes { get; set; } }

    public class Hashes { public string Sha1Hash { get; set; } }
    #endregion
}
