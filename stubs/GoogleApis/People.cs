// Stand-in for Google's generated PeopleService v1 API client package (not served; sign-in cannot run here).
// Contacts really are kept, in people.json under the stand-in folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Google.Apis.Requests;
using Google.Apis.Services;

namespace Google.Apis.PeopleService.v1.Data
{
    public class Source { public DateTime? UpdateTime { get; set; } }
    public class FieldMetadata { public bool? Primary { get; set; } public Source Source { get; set; } }
    public class PersonMetadata { public bool? Deleted { get; set; } public IList<Source> Sources { get; set; } }

    /// <summary>Stand-in base of the per-field entries, which all carry field metadata.</summary>
    public abstract class FieldEntry { public FieldMetadata Metadata { get; set; } }
    public class Name : FieldEntry { public string GivenName { get; set; } public string FamilyName { get; set; } }
    public class Nickname : FieldEntry { public string Value { get; set; } }
    public class Url : FieldEntry { public string Value { get; set; } }
    public class EmailAddress : FieldEntry { public string Value { get; set; } }
    public class Occupation : FieldEntry { public string Value { get; set; } }
    public class Organization : FieldEntry { public string Name { get; set; } }
    public class PhoneNumber : FieldEntry { public string Value { get; set; } public string Type { get; set; } }

    public class Address : FieldEntry
    {
        public string StreetAddress { get; set; } public string City { get; set; } public string Region { get; set; }
        public string Country { get; set; } public string PostalCode { get; set; }
    }

    public class ImClient : FieldEntry { public string Protocol { get; set; } public string FormattedProtocol { get; set; } public string Username { get; set; } }
    public class Date { public int? Year { get; set; } public int? Month { get; set; } public int? Day { get; set; } }
    public class Birthday : FieldEntry { public string Text { get; set; } public Date Date { get; set; } }
    public class Biography : FieldEntry { public string ContentType { get; set; } public string Value { get; set; } }

    public class Person
    {
        public string ResourceName { get; set; } public PersonMetadata Metadata { get; set; } public IList<Name> Names { get; set; }
        public IList<Nickname> Nicknames { get; set; } public IList<Url> Urls { get; set; } public IList<EmailAddress> EmailAddresses { get; set; }
        public IList<PhoneNumber> PhoneNumbers { get; set; } public IList<Address> Addresses { get; set; }
        public IList<ImClient> ImClients { get; set; } public IList<Birthday> Birthdays { get; set; }
        public IList<Occupation> Occupations { get; set; } public IList<Organization> Organizations { get; set; }
        public IList<Biography> Biographies { get; set; }
    }

    public class ListConnectionsResponse { public IList<Person> Connections { get; set; } public string NextPageToken { get; set; } }
}

namespace Google.Apis.PeopleService.v1
{
    public class PeopleServiceService : BaseClientService
    {
        public PeopleServiceService(Initializer initializer) : base(initializer, Scope.Contacts)
        {
            People = new PeopleResource(this);
        }

        public static class Scope
        {
            public const string Contacts = "https://www.googleapis.com/auth/contacts";
            public const string UserinfoProfile = "https://www.googleapis.com/auth/userinfo.profile";
        }

        public PeopleResource People { get; }
    }

    public class PeopleResource(PeopleServiceService service)
    {
        private const string Index = "people";

        public ConnectionsResource Connections { get; } = new ConnectionsResource(service);

        public class ConnectionsResource(PeopleServiceService service)
        {
            /// <summary>All contacts come in one page, with every field.</summary>
            public class ListRequest : ClientServiceRequest<Data.ListConnectionsResponse>
            {
                public string PersonFields { get; set; }
                public string PageToken { get; set; }
            }

            public ListRequest List(string resourceName)
            {
                // The resourceName, PersonFields and PageToken given are not read, and
                // NextPageToken is never set. The real connections.list accepts only people/me as
                // resourceName and refuses a request without personFields.
                return service.Request(new ListRequest(), r => LocalCloud.Use(Index, (List<Data.Person> people) => new Data.ListConnectionsResponse { Connections = people.Count > 0 ? people : null }));
            }
        }

        /// <summary>Every field comes back, whatever PersonFields names.</summary>
        public class GetRequest : ClientServiceRequest<Data.Person>
        {
            public string PersonFields { get; set; }
        }

        public class UpdateContactRequest : ClientServiceRequest<Data.Person>
        {
            public string UpdatePersonFields { get; set; }
        }

        public class DeleteContactRequest : ClientServiceRequest<string>
        {
        }

        public GetRequest Get(string resourceName)
        {
            // A request with no PersonFields goes through here, while the real people.get refuses
            // a request without personFields.
            return service.Request(new GetRequest(), r => LocalCloud.Use(Index, (List<Data.Person> people) => Find(people, resourceName)));
        }

        public ClientServiceRequest<Data.Person> CreateContact(Data.Person body)
        {
            return service.Request(() => LocalCloud.Use(Index, (List<Data.Person> people) =>
            {
                body.ResourceName = "people/c" + LocalCloud.NewId();
                people.Add(Stamp(body));
                return body;
            }));
        }

        /// <summary>Copies the fields the mask names (camelCase property names) from body to the stored contact.</summary>
        public UpdateContactRequest UpdateContact(Data.Person body, string resourceName)
        {
            return service.Request(new UpdateContactRequest(), r => LocalCloud.Use(Index, (List<Data.Person> people) =>
            {
                // No etag is compared, and these models carry none. The real updateContact needs
                // the contact's current etag in metadata.sources and refuses a stale one.
                Data.Person stored = Find(people, resourceName);
                foreach (string field in (r.UpdatePersonFields ?? throw service.Error("updatePersonFields mask is required.")).Split(','))
                {
                    PropertyInfo property = typeof(Data.Person).GetProperty(field.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null || property.Name == "Metadata" || property.Name == "ResourceName")
                    {
                        throw service.Error("Invalid updatePersonFields mask path: " + field);
                    }
                    property.SetValue(stored, property.GetValue(body));
                }
                return Stamp(stored);
            }));
        }

        public DeleteContactRequest DeleteContact(string resourceName)
        {
            return service.Request(new DeleteContactRequest(), r => LocalCloud.Use(Index, (List<Data.Person> people) => people.Remove(Find(people, resourceName)) ? "" : null));
        }

        private Data.Person Find(List<Data.Person> people, string resourceName)
        {
            return people.Find(p => p.ResourceName == resourceName) ?? throw service.NotFound("Person " + resourceName);
        }

        /// <summary>
        /// Sets what the server keeps: the contact's source with its update time, field metadata on every
        /// entry (the first of a field primary when none is), and the formatted IM protocol.
        /// </summary>
        private static Data.Person Stamp(Data.Person person)
        {
            Data.Source source = new Data.Source { UpdateTime = DateTime.UtcNow };
            person.Metadata = new Data.PersonMetadata { Sources = new List<Data.Source> { source } };
            foreach (PropertyInfo property in typeof(Data.Person).GetProperties())
            {
                if (property.GetValue(person) is IEnumerable<Data.FieldEntry> entries)
                {
                    bool hasPrimary = entries.Any(e => e.Metadata?.Primary == true);
                    foreach (Data.FieldEntry entry in entries)
                    {
                        entry.Metadata = entry.Metadata ?? new Data.FieldMetadata();
                        entry.Metadata.Primary = entry.Metadata.Primary == true || !hasPrimary && entry == entries.First();
                        entry.Metadata.Source = source;
                        if (entry is Data.ImClient im)
                        {
                            // The protocol is copied unchanged, while the real service formats it
                            // for the viewer's locale.
                            im.FormattedProtocol = im.Protocol;
                        }
                    }
                }
            }
            return person;
        }
    }
}
