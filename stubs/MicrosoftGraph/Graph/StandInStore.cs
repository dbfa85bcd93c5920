// Stand-in for the old Microsoft Graph request-builder SDK (Microsoft.Graph v1-v3, not served): the local "cloud" behind it.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// The folder named by CLOUD_STANDIN_DIR (default: cloud-stand-in under the temp folder), subfolder microsoft, so
    /// two copies of a program share one cloud. The drive is the real directory tree "drive"; calendars, each
    /// calendar's events, contacts and sent mail are one JSON array file each.
    /// </summary>
    internal static class StandInStore
    {
        internal static readonly object Gate = new object();
        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        internal static string Root
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("CLOUD_STANDIN_DIR");
                return Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "cloud-stand-in") : dir, "microsoft");
            }
        }

        internal static ServiceException Error(string code, string message) => new ServiceException(new Error { Code = code, Message = message });

        internal static ServiceException NotFound(string path) => Error("itemNotFound", "The resource could not be found: " + path);

        #region JSON kinds
        internal static JArray Load(string kind)
        {
            var file = Path.Combine(Root, kind + ".json");
            var all = File.Exists(file) ? JArray.Load(new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None }) : new JArray();
            // The mailbox always has its default calendar.
            if (kind == "calendars" && all.Count == 0)
            {
                all.Add(JObject.FromObject(new Calendar { Id = Guid.NewGuid().ToString("N"), Name = "Calendar" }, Json));
                Save(kind, all);
            }
            return all;
        }

        /// <summary>The kind holding a calendar's events: "events" for the default calendar (a null id or the first one's), else "events-" + id.</summary>
        internal static string EventsKind(string calendarId)
        {
            lock (Gate)
            {
                var calendars = Load("calendars");
                if (calendarId != null && !calendars.Any(x => (string)x["Id"] == calendarId))
                    throw NotFound("/me/calendars/" + calendarId);
                return calendarId == null || calendarId == (string)calendars[0]["Id"] ? "events" : "events-" + calendarId;
            }
        }

        internal static void Save(string kind, JArray all)
        {
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, kind + ".json"), all.ToString());
        }

        internal static T Read<T>(JToken token) where T : Entity
        {
            var item = token.ToObject<T>(Json);
            item.Complete();
            return item;
        }

        /// <summary>Stamps the item at index i as the server does, saves the kind and returns the stored item.</summary>
        internal static T Write<T>(string kind, JArray all, int i, bool created) where T : Entity
        {
            var item = all[i].ToObject<T>(Json);
            item.Stamp(DateTimeOffset.UtcNow, created);
            all[i] = JObject.FromObject(item, Json);
            Save(kind, all);
            return Read<T>(all[i]);
        }
        #endregion

        #region Drive
        /// <summary>Turns an ItemWithPath path ("/a/b/", "a/b", "/") into "a/b"; "" is the root.</summary>
        internal static string Relative(string path)
        {
            var rel = (path ?? "").Trim('/');
            if (rel.Contains('\\') || (rel != "" && rel.Split('/').Any(s => s == "" || s == "." || s == "..")))
                throw Error("invalidRequest", "Invalid path: " + path);
            return rel;
        }

        internal static string Full(string rel, bool mustExist)
        {
            var root = Path.Combine(Root, "drive");
            Directory.CreateDirectory(root);
            var full = rel == "" ? root : Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar));
            if (mustExist && !File.Exists(full) && !Directory.Exists(full))
                throw NotFound("/" + rel);
            return full;
        }

        internal static DriveItem Item(string rel)
        {
            var full = Full(rel, true);
            FileSystemInfo info = File.Exists(full) ? new FileInfo(full) : new DirectoryInfo(full);
            var parent = rel.Contains('/') ? "/" + rel.Substring(0, rel.LastIndexOf('/')) : "";
            var item = new DriveItem
            {
                Id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(rel.ToLowerInvariant())), 0, 8),
                Name = rel == "" ? "root" : info.Name,
                ParentReference = new ItemReference { Path = rel == "" ? null : "/drive/root:" + parent },
                LastModifiedDateTime = new DateTimeOffset(info.LastWriteTimeUtc),
                WebUrl = new Uri(full).AbsoluteUri
            };
            if (info is FileInfo file)
            {
                using (var stream = file.OpenRead())
                    item.File = new FileFacet { Hashes = new Hashes { Sha1Hash = Convert.ToHexString(SHA1.HashData(stream)) } };
                item.Size = file.Length;
            }
            else
            {
                var dir = (DirectoryInfo)info;
                item.Folder = new Folder { ChildCount = dir.EnumerateFileSystemInfos().Count() };
                item.Size = dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            return item;
        }
        #endregion
    }
}
