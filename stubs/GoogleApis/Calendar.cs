// Stand-in for Google's generated Calendar v3 API client package (not served; sign-in cannot run here).
// Calendars and their events really are kept, in calendar.json under the stand-in folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Requests;
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// Keeps calendars and their events in the shared local JSON store through CalendarStore.Use,
    /// which adds a primary calendar whenever none is stored. Each resource method builds a request
    /// whose body runs on the loaded store once executed. The result is handed back as a copy.
    /// </summary>
    public class Calendar
    {
        public string Id { get; set; } public string Summary { get; set; } public string Description { get; set; } public string Kind { get; set; }
        public string Location { get; set; } public string TimeZone { get; set; }
    }

    public class CalendarListEntry { public string Id { get; set; } }
    public class CalendarList { public IList<CalendarListEntry> Items { get; set; } }
    public class Events { public IList<Event> Items { get; set; } = new List<Event>(); public string NextPageToken { get; set; } }
    public class EventDateTime { public string Date { get; set; } public System.DateTime? DateTime { get; set; } public string TimeZone { get; set; } }
    public class EventReminder { public int? Minutes { get; set; } }

    public class Event
    {
        public string Id { get; set; } public EventDateTime Start { get; set; } public EventDateTime End { get; set; }
        public bool? EndTimeUnspecified { get; set; } public DateTime? Created { get; set; } public DateTime? Updated { get; set; }
        public string Summary { get; set; } public string Description { get; set; } public string Kind { get; set; }
        public string Location { get; set; } public string Status { get; set; } public string HtmlLink { get; set; }
        public SourceData Source { get; set; } public IList<string> Recurrence { get; set; } public RemindersData Reminders { get; set; }

        public class SourceData { public string Title { get; set; } public string Url { get; set; } }
        public class RemindersData { public bool? UseDefault { get; set; } public IList<EventReminder> Overrides { get; set; } }
    }
}

namespace Google.Apis.Calendar.v3
{
    /// <summary>The stored calendars (a "primary" one always there) and each calendar's events.</summary>
    internal class CalendarStore
    {
        public List<Data.Calendar> Calendars { get; set; } = new List<Data.Calendar>();
        public Dictionary<string, List<Data.Event>> Events { get; set; } = new Dictionary<string, List<Data.Event>>();

        /// <summary>Runs work on the calendars and the events of the given calendar (none when the id is null).</summary>
        internal static TR Use<TR>(CalendarService service, string calendarId, Func<CalendarStore, List<Data.Event>, TR> work)
        {
            return LocalCloud.Use("calendar", (CalendarStore s) =>
            {
                if (!s.Calendars.Any())
                {
                    // The primary calendar keeps the literal id primary here, whereas the real
                    // service answers with the account's own address as its id.
                    s.Calendars.Add(new Data.Calendar { Id = "primary", Summary = "Calendar", Kind = "calendar#calendar", TimeZone = "UTC" });
                    s.Events["primary"] = new List<Data.Event>();
                }
                if (calendarId != null && !s.Events.ContainsKey(calendarId))
                {
                    throw service.NotFound("Calendar " + calendarId);
                }
                return work(s, calendarId == null ? null : s.Events[calendarId]);
            });
        }
    }

    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer, Scope.Calendar)
        {
            CalendarList = new CalendarListResource(this);
            Calendars = new CalendarsResource(this);
            Events = new EventsResource(this);
        }

        public static class Scope
        {
            public const string Calendar = "https://www.googleapis.com/auth/calendar";
        }

        public CalendarListResource CalendarList { get; }
        public CalendarsResource Calendars { get; }
        public EventsResource Events { get; }
    }

    public class CalendarListResource(CalendarService service)
    {
        public ClientServiceRequest<Data.CalendarList> List()
        {
            return service.Request(() => CalendarStore.Use(service, null,
                (s, e) => new Data.CalendarList { Items = s.Calendars.Select(c => new Data.CalendarListEntry { Id = c.Id }).ToList() }));
        }
    }

    public class CalendarsResource(CalendarService service)
    {
        public ClientServiceRequest<Data.Calendar> Get(string calendarId)
        {
            return service.Request(() => CalendarStore.Use(service, calendarId, (s, e) => s.Calendars.First(c => c.Id == calendarId)));
        }

        public ClientServiceRequest<Data.Calendar> Insert(Data.Calendar body)
        {
            return service.Request(() => CalendarStore.Use(service, null, (s, e) =>
            {
                if (string.IsNullOrEmpty(body.Summary))
                {
                    throw service.Error("Missing title.");
                }
                body.Id = LocalCloud.NewId() + "@group.calendar.google.com";
                body.Kind = "calendar#calendar";
                s.Calendars.Add(body);
                s.Events[body.Id] = new List<Data.Event>();
                return body;
            }));
        }
    }

    public class EventsResource(CalendarService service)
    {
        /// <summary>All events come in one page.</summary>
        public class ListRequest : ClientServiceRequest<Data.Events>
        {
            public string PageToken { get; set; }
        }

        public ListRequest List(string calendarId)
        {
            return service.Request(new ListRequest(), r => CalendarStore.Use(service, calendarId, (s, e) => new Data.Events { Items = e }));
        }

        public ClientServiceRequest<Data.Event> Get(string calendarId, string eventId)
        {
            return service.Request(() => CalendarStore.Use(service, calendarId, (s, e) => e.Find(x => x.Id == eventId) ?? throw service.NotFound("Event " + eventId)));
        }

        /// <summary>Keeps the given id when it is free, else makes one.</summary>
        public ClientServiceRequest<Data.Event> Insert(Data.Event body, string calendarId)
        {
            // Unlike the real client, which leaves the request body untouched, this stub sets Id,
            // Created, Updated, Kind, Status and Reminders on the caller's own body object. A
            // caller's id is taken as it is, without the real service's rule that it be 5 to 1024
            // base32hex characters.
            return service.Request(() => CalendarStore.Use(service, calendarId, (s, e) =>
            {
                if (e.Any(x => x.Id == body.Id))
                {
                    throw service.Error("The requested identifier already exists.");
                }
                body.Id = string.IsNullOrEmpty(body.Id) ? LocalCloud.NewId() : body.Id;
                body.Created = DateTime.UtcNow;
                e.Add(Check(body));
                return body;
            }));
        }

        public ClientServiceRequest<Data.Event> Update(Data.Event body, string calendarId, string eventId)
        {
            return service.Request(() => CalendarStore.Use(service, calendarId, (s, e) =>
            {
                int i = e.FindIndex(x => x.Id == eventId);
                body.Id = eventId;
                body.Created = i < 0 ? throw service.NotFound("Event " + eventId) : e[i].Created;
                return e[i] = Check(body);
            }));
        }

        public ClientServiceRequest<string> Delete(string calendarId, string eventId)
        {
            return service.Request(() => CalendarStore.Use(service, calendarId,
                (s, e) => e.RemoveAll(x => x.Id == eventId) > 0 ? "" : throw service.NotFound("Event " + eventId)));
        }

        /// <summary>Refuses an event without start or end, and sets what the server sets.</summary>
        private Data.Event Check(Data.Event ev)
        {
            if (ev.Start?.DateTime == null && ev.Start?.Date == null)
            {
                throw service.Error("Missing start time.");
            }
            if (ev.End?.DateTime == null && ev.End?.Date == null && ev.EndTimeUnspecified != true)
            {
                throw service.Error("Missing end time.");
            }
            ev.Updated = DateTime.UtcNow;
            ev.Kind = "calendar#event";
            ev.Status = ev.Status ?? "confirmed";
            ev.Reminders = ev.Reminders ?? new Data.Event.RemindersData { UseDefault = true };
            return ev;
        }
    }
}
