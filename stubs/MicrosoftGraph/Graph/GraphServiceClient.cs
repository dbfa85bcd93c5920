// Stand-in for the old Microsoft Graph request-builder SDK (Microsoft.Graph v1-v3, not served): the client, its
// authentication hook and the request chains the cloud library calls, run on the local store (StandInStore).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    public class DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate) : IAuthenticationProvider
    {
        public Task AuthenticateRequestAsync(HttpRequestMessage request) => authenticateRequestAsyncDelegate(request);
    }

    public class GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
    {
        public UserRequestBuilder Me => new UserRequestBuilder(this);
        public DriveRequestBuilder Drive => new DriveRequestBuilder(this, "/drive");

        /// <summary>
        /// Like the real client, every request first goes through the authentication provider and is refused
        /// without a bearer token; then it runs on the store.
        /// </summary>
        internal async Task<T> Send<T>(string method, string url, Func<T> run)
        {
            // No HTTP request is sent. The message exists only so the authentication provider can
            // set its headers, and the local store does the work instead of the service.
            using (var request = new HttpRequestMessage(new HttpMethod(method), baseUrl + url))
            {
                await authenticationProvider.AuthenticateRequestAsync(request);
                if (request.Headers.Authorization?.Scheme != "Bearer" || string.IsNullOrEmpty(request.Headers.Authorization.Parameter))
                    throw StandInStore.Error("InvalidAuthenticationToken", "Access token is empty.");
            }
            lock (StandInStore.Gate)
                return run();
        }
    }

    public class RequestBuilder<TRequest>(Func<TRequest> create)
    {
        public TRequest Request() => create();
    }

    public class UserRequestBuilder(GraphServiceClient client)
    {
        public CalendarCollectionRequestBuilder Calendars => new CalendarCollectionRequestBuilder(client);
        public CalendarRequestBuilder Calendar => new CalendarRequestBuilder(client, "/me/calendar", null);
        /// <summary>The default calendar's events.</summary>
        public CollectionRequestBuilder<Event> Events => new CollectionRequestBuilder<Event>(client, "/me/events", "events");
        public CollectionRequestBuilder<Contact> Contacts => new CollectionRequestBuilder<Contact>(client, "/me/contacts", "contacts");
        public DriveRequestBuilder Drive => new DriveRequestBuilder(client, "/me/drive");

        public RequestBuilder<SendMailRequest> SendMail(Message message, bool? saveToSentItems) =>
            new RequestBuilder<SendMailRequest>(() => new SendMailRequest(client, message, saveToSentItems));
    }

    #region Calendars, events, contacts (one JSON kind each; events one per calendar)
    /// <summary>A calendar by id, or for a null id the default calendar (the first of the kind "calendars").</summary>
    public class CalendarRequestBuilder(GraphServiceClient client, string url, string id) : RequestBuilder<ItemRequest<Calendar>>(() => new ItemRequest<Calendar>(client, url, "calendars", id))
    {
        /// <summary>
        /// Reading this property already calls EventsKind, which reads the store and throws for an
        /// unknown calendar id, before any request is authenticated. The SDK's builders only build
        /// URLs and fail when the request is sent.
        /// </summary>
        public CollectionRequestBuilder<Event> Events => new CollectionRequestBuilder<Event>(client, url + "/events", StandInStore.EventsKind(id));
    }

    public class CalendarCollectionRequestBuilder(GraphServiceClient client)
        : RequestBuilder<CollectionRequest<Calendar>>(() => new CollectionRequest<Calendar>(client, "/me/calendars", "calendars", 0))
    {
        public CalendarRequestBuilder this[string id] => new CalendarRequestBuilder(client, "/me/calendars/" + id, id);
    }

    public class CollectionRequestBuilder<T>(GraphServiceClient client, string url, string kind)
        : RequestBuilder<CollectionRequest<T>>(() => new CollectionRequest<T>(client, url, kind, 0)) where T : Entity
    {
        public RequestBuilder<ItemRequest<T>> this[string id] => new RequestBuilder<ItemRequest<T>>(() => new ItemRequest<T>(client, url + "/" + id, kind, id));
    }

    public class CollectionPage<T> : System.Collections.Generic.List<T> where T : Entity
    {
        /// <summary>Null on the last page.</summary>
        public CollectionRequest<T> NextPageRequest { get; internal set; }
    }

    public class CollectionRequest<T>(GraphServiceClient client, string url, string kind, int skip) where T : Entity
    {
        private const int PageSize = 10;

        /// <summary>
        /// No query options such as Filter, Select, OrderBy or Top can be given, and items come in
        /// stored order. The SDK's collection requests offer those options.
        /// </summary>
        public Task<CollectionPage<T>> GetAsync() => client.Send("GET", url + "?$top=" + PageSize + "&$skip=" + skip, () =>
        {
            var all = StandInStore.Load(kind);
            var page = new CollectionPage<T>();
            page.AddRange(all.Skip(skip).Take(PageSize).Select(StandInStore.Read<T>));
            if (all.Count > skip + PageSize)
                page.NextPageRequest = new CollectionRequest<T>(client, url, kind, skip + PageSize);
            return page;
        });

        public Task<T> AddAsync(T item) => client.Send("POST", url, () =>
        {
            var all = StandInStore.Load(kind);
            var stored = JObject.FromObject(item, StandInStore.Json);
            stored["Id"] = Guid.NewGuid().ToString("N");
            all.Add(stored);
            return StandInStore.Write<T>(kind, all, all.Count - 1, true);
        });
    }

    /// <summary>One item of a kind by id; a null id is the first item (the default calendar).</summary>
    public class ItemRequest<T>(GraphServiceClient client, string url, string kind, string id) where T : Entity
    {
        private int Find(JArray all)
        {
            var i = id == null ? 0 : all.ToList().FindIndex(x => (string)x["Id"] == id);
            if (i < 0 || i >= all.Count)
                throw StandInStore.NotFound(url);
            return i;
        }

        public Task<T> GetAsync() => client.Send("GET", url, () =>
        {
            var all = StandInStore.Load(kind);
            return StandInStore.Read<T>(all[Find(all)]);
        });

        /// <summary>PATCH: the non-null properties of the patch replace the stored ones.</summary>
        public Task<T> UpdateAsync(T patch) => client.Send("PATCH", url, () =>
        {
            var all = StandInStore.Load(kind);
            var i = Find(all);
            var stored = (JObject)all[i];
            var storedId = stored["Id"];
            stored.Merge(JObject.FromObject(patch, StandInStore.Json), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            stored["Id"] = storedId;
            return StandInStore.Write<T>(kind, all, i, false);
        });

        public Task DeleteAsync() => client.Send("DELETE", url, () =>
        {
            var all = StandInStore.Load(kind);
            all.RemoveAt(Find(all));
            StandInStore.Save(kind, all);
            return true;
        });

        /// <summary>A PUT on the item (e.g. /me/calendar), which the service refuses: items are added to their collection.</summary>
        public Task<T> CreateAsync(T item) => client.Send<T>("PUT", url, () => throw StandInStore.Error("invalidRequest", "The item cannot be created here: " + url));
    }
    #endregion

    #region Mail
    public class SendMailRequest(GraphServiceClient client, Message message, bool? saveToSentItems)
    {
        /// <summary>Nothing leaves the machine; the message is kept in the kind "sentitems" unless saveToSentItems is false.</summary>
        public Task PostAsync() => client.Send("POST", "/me/sendMail", () =>
        {
            if (saveToSentItems == false)
                return false;
            var all = StandInStore.Load("sentitems");
            var stored = JObject.FromObject(message, StandInStore.Json);
            stored["Id"] = Guid.NewGuid().ToString("N");
            stored["SentDateTime"] = DateTimeOffset.UtcNow;
            all.Add(stored);
            StandInStore.Save("sentitems", all);
            return true;
        });
    }
    #endregion

    #region Drive (a directory tree addressed by path)
    public class DriveRequestBuilder(GraphServiceClient client, string url)
    {
        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(client, url + "/root", "/");
    }

    public class DriveItemRequestBuilder(GraphServiceClient client, string url, string path) : RequestBuilder<DriveItemRequest>(() => new DriveItemRequest(client, url, path))
    {
        /// <summary>Addresses an item below this one (used on the root, so the path is from the root).</summary>
        public DriveItemRequestBuilder ItemWithPath(string subPath) => new DriveItemRequestBuilder(client, url + ":" + subPath + ":", path.TrimEnd('/') + "/" + subPath);
        public RequestBuilder<DriveItemChildrenRequest> Children => new RequestBuilder<DriveItemChildrenRequest>(() => new DriveItemChildrenRequest(client, url + "/children", path));
        public RequestBuilder<DriveItemContentRequest> Content => new RequestBuilder<DriveItemContentRequest>(() => new DriveItemContentRequest(client, url + "/content", path));
    }

    public class DriveItemRequest(GraphServiceClient client, string url, string path)
    {
        public Task<DriveItem> GetAsync() => client.Send("GET", url, () => StandInStore.Item(StandInStore.Relative(path)));

        public Task DeleteAsync() => client.Send("DELETE", url, () =>
        {
            var rel = StandInStore.Relative(path);
            var full = StandInStore.Full(rel, true);
            if (rel == "")
                throw StandInStore.Error("invalidRequest", "The root cannot be deleted.");
            if (File.Exists(full))
                File.Delete(full);
            else
                Directory.Delete(full, true);
            return true;
        });
    }

    public class DriveItemChildrenCollectionPage : System.Collections.Generic.List<DriveItem>
    {
        /// <summary>Null on the last page.</summary>
        public DriveItemChildrenRequest NextPageRequest { get; internal set; }
    }

    public class DriveItemChildrenRequest(GraphServiceClient client, string url, string path, int skip = 0)
    {
        private const int PageSize = 200;

        /// <summary>The children by name, a page of 200 at a time, as the service pages them.</summary>
        public Task<DriveItemChildrenCollectionPage> GetAsync() => client.Send("GET", url + "?$skip=" + skip, () =>
        {
            var rel = StandInStore.Relative(path);
            var full = StandInStore.Full(rel, true);
            var page = new DriveItemChildrenCollectionPage();
            if (Directory.Exists(full))
            {
                var all = new DirectoryInfo(full).EnumerateFileSystemInfos().OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
                page.AddRange(all.Skip(skip).Take(PageSize).Select(x => StandInStore.Item(rel == "" ? x.Name : rel + "/" + x.Name)));
                if (all.Count > skip + PageSize)
                    page.NextPageRequest = new DriveItemChildrenRequest(client, url, path, skip + PageSize);
            }
            return page;
        });

        /// <summary>Creates a folder; an existing name fails, as the service's default conflict behaviour does.</summary>
        public Task<DriveItem> AddAsync(DriveItem item) => client.Send("POST", url, () =>
        {
            var rel = StandInStore.Relative(path);
            var full = StandInStore.Full(rel, true);
            if (string.IsNullOrEmpty(item.Name) || item.Name.IndexOfAny(new[] { '/', '\\' }) >= 0 || item.Name == "." || item.Name == ".." || !Directory.Exists(full))
                throw StandInStore.Error("invalidRequest", "Invalid name or parent: " + item.Name);
            var child = Path.Combine(full, item.Name);
            if (File.Exists(child) || Directory.Exists(child))
                throw StandInStore.Error("nameAlreadyExists", "An item with the same name already exists under the parent: " + item.Name);
            Directory.CreateDirectory(child);
            return StandInStore.Item(rel == "" ? item.Name : rel + "/" + item.Name);
        });
    }

    public class DriveItemContentRequest(GraphServiceClient client, string url, string path)
    {
        /// <summary>The whole content in a seekable stream.</summary>
        public Task<Stream> GetAsync() => client.Send("GET", url, () =>
        {
            var full = StandInStore.Full(StandInStore.Relative(path), true);
            if (!File.Exists(full))
                throw StandInStore.NotFound(path);
            return (Stream)new MemoryStream(File.ReadAllBytes(full));
        });

        /// <summary>Creates or replaces the file (and any missing parent folders) from the stream's current position.</summary>
        public Task<T> PutAsync<T>(Stream content) where T : DriveItem => client.Send("PUT", url, () =>
        {
            var rel = StandInStore.Relative(path);
            var full = StandInStore.Full(rel, false);
            if (rel == "" || Directory.Exists(full))
                throw StandInStore.Error("invalidRequest", "A folder takes no content: " + path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (var file = File.Create(full))
                content.CopyTo(file);
            return (T)StandInStore.Item(rel);
        });
    }
    #endregion
}
