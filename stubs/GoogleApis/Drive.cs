// Stand-in for Google's generated Drive v3 API client package (not served; sign-in cannot run here).
// Files really are stored: metadata in drive.json, contents as blob files, under the stand-in folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Google.Apis.Download;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;

namespace Google.Apis.Drive.v3.Data
{
    /// <summary>
    /// Keeps file entries in the shared local JSON list and each file's contents in a blob file
    /// named by its id. Requests built by FilesResource run against that list once executed.
    /// Downloads and uploads call Read and Add directly, and those two check the credential
    /// themselves.
    /// </summary>
    public class File
    {
        public string Id { get; set; } public string Name { get; set; } public string MimeType { get; set; }
        public IList<string> Parents { get; set; } public DateTime? CreatedTime { get; set; } public DateTime? ModifiedTime { get; set; }
        public long? Size { get; set; } public bool? Trashed { get; set; }
    }

    public class FileList { public IList<File> Files { get; set; } = new List<File>(); public string NextPageToken { get; set; } }
}

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer, Scope.Drive)
        {
            Files = new FilesResource(this);
        }

        public static class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";
            public const string DriveMetadata = "https://www.googleapis.com/auth/drive.metadata";
        }

        public FilesResource Files { get; }
    }

    public class FilesResource(DriveService service)
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private const string Index = "drive";
        private const int PageSize = 100;
        // One clause of a query: '<id>' in parents, or field=value; quoted values use \\ and \' escapes.
        private static readonly Regex Clause = new Regex(@"\G\s*(?:'((?:[^'\\]|\\.)*)'\s+in\s+parents|(\w+)\s*=\s*(?:'((?:[^'\\]|\\.)*)'|(true|false)))\s*(?:and\s+|$)");

        private static string BlobPath(string id) => Path.Combine(LocalCloud.Dir, "blobs", id);

        /// <summary>Fields is not applied: whole entries come back.</summary>
        public class ListRequest : ClientServiceRequest<Data.FileList>
        {
            public string Q { get; set; }
            public string Fields { get; set; }
            public string PageToken { get; set; }
        }

        public class CreateRequest : ClientServiceRequest<Data.File>
        {
            /// <summary>
            /// Fields is ignored here as well, so the whole entry comes back, whereas the real
            /// service without fields answers with only a few default fields such as id, name and
            /// mimeType.
            /// </summary>
            public string Fields { get; set; }
        }

        public class DeleteRequest : ClientServiceRequest<string>
        {
        }

        public class GetRequest(FilesResource resource, string fileId) : ClientServiceRequest<Data.File>
        {
            /// <summary>Writes the file's contents to the stream; a failure is reported in the result, not thrown.</summary>
            public Task<IDownloadProgress> DownloadAsync(Stream stream)
            {
                return Task.Run<IDownloadProgress>(() =>
                {
                    try
                    {
                        stream.Write(resource.Read(fileId));
                        return new Progress(DownloadStatus.Completed);
                    }
                    catch (Exception)
                    {
                        return new Progress(DownloadStatus.Failed);
                    }
                });
            }
        }

        public class CreateMediaUpload(FilesResource resource, Data.File body, Stream stream, string contentType)
        {
            public string Fields { get; set; }
            public Data.File ResponseBody { get; private set; }

            /// <summary>Reads the whole stream into a new file; a failure is reported in the result, not thrown.</summary>
            public Task<IUploadProgress> UploadAsync()
            {
                return Task.Run<IUploadProgress>(() =>
                {
                    try
                    {
                        MemoryStream content = new MemoryStream();
                        stream.CopyTo(content);
                        ResponseBody = resource.Add(body, contentType, content.ToArray());
                        return new Progress(DownloadStatus.Completed);
                    }
                    catch (Exception)
                    {
                        return new Progress(DownloadStatus.Failed);
                    }
                });
            }
        }

        private class Progress(DownloadStatus status) : IDownloadProgress, IUploadProgress
        {
            public DownloadStatus Status => status;
            UploadStatus IUploadProgress.Status => status == DownloadStatus.Completed ? UploadStatus.Completed : UploadStatus.Failed;
        }

        /// <summary>The matching files a page of 100 at a time, the service's default; the page token is the offset.</summary>
        public ListRequest List()
        {
            return service.Request(new ListRequest(), r =>
            {
                Func<Data.File, bool> match = Parse(r.Q);
                int skip = string.IsNullOrEmpty(r.PageToken) ? 0 : int.TryParse(r.PageToken, out int n) ? n : throw service.Error("Invalid Value: pageToken");
                return LocalCloud.Use(Index, (List<Data.File> files) =>
                {
                    List<Data.File> all = files.Where(match).ToList();
                    return new Data.FileList { Files = all.Skip(skip).Take(PageSize).ToList(), NextPageToken = all.Count > skip + PageSize ? (skip + PageSize).ToString() : null };
                });
            });
        }

        /// <summary>Creates a file without contents, or a folder.</summary>
        public CreateRequest Create(Data.File body)
        {
            return service.Request(new CreateRequest(), r => Add(body, body.MimeType, null));
        }

        public CreateMediaUpload Create(Data.File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(this, body, stream, contentType);
        }

        /// <summary>Deletes the file for good; a folder takes its contents with it.</summary>
        public DeleteRequest Delete(string fileId)
        {
            return service.Request(new DeleteRequest(), r => LocalCloud.Use(Index, (List<Data.File> files) =>
            {
                List<string> gone = new List<string> { Find(files, fileId).Id };
                for (int i = 0; i < gone.Count; i++)
                {
                    gone.AddRange(files.Where(f => f.Parents.Contains(gone[i])).Select(f => f.Id));
                }
                files.RemoveAll(f => gone.Contains(f.Id));
                gone.ForEach(id => System.IO.File.Delete(BlobPath(id)));
                return "";
            }));
        }

        public GetRequest Get(string fileId)
        {
            return service.Request(new GetRequest(this, fileId), r => LocalCloud.Use(Index, (List<Data.File> files) => Find(files, fileId)));
        }

        private Data.File Find(List<Data.File> files, string fileId)
        {
            return files.FirstOrDefault(f => f.Id == fileId) ?? throw service.NotFound("File " + fileId);
        }

        private byte[] Read(string fileId)
        {
            service.Authorize();
            return LocalCloud.Use(Index, (List<Data.File> files) => Find(files, fileId).MimeType == FolderMimeType
                ? throw service.Error("Only files with binary content can be downloaded.") : System.IO.File.ReadAllBytes(BlobPath(fileId)));
        }

        private Data.File Add(Data.File body, string mimeType, byte[] content)
        {
            service.Authorize();
            return LocalCloud.Use(Index, (List<Data.File> files) =>
            {
                // The parent alias root is stored as given, whereas the real service reports the
                // root folder's actual id in parents.
                List<string> parents = body.Parents?.ToList() ?? new List<string> { "root" };
                string missing = parents.FirstOrDefault(p => p != "root" && !files.Any(f => f.Id == p && f.MimeType == FolderMimeType));
                if (missing != null)
                {
                    throw service.NotFound("File " + missing);
                }
                DateTime now = DateTime.UtcNow;
                Data.File file = new Data.File
                {
                    Id = LocalCloud.NewId(), Name = body.Name ?? "Untitled", MimeType = mimeType ?? "application/octet-stream", Parents = parents,
                    CreatedTime = now, ModifiedTime = now, Size = content?.Length, Trashed = false
                };
                if (content != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(BlobPath(file.Id)));
                    System.IO.File.WriteAllBytes(BlobPath(file.Id), content);
                }
                files.Add(file);
                return file;
            });
        }

        /// <summary>
        /// Turns a query of clauses joined by "and" into a test: '&lt;id&gt;' in parents ("root" is the
        /// root folder), name='…', mimeType='…' and trashed=true|false.
        /// </summary>
        private Func<Data.File, bool> Parse(string q)
        {
            // Operators the real query language also accepts, such as contains, !=, or and not,
            // are refused here with an Invalid Value error.
            List<Func<Data.File, bool>> tests = new List<Func<Data.File, bool>>();
            q = q ?? "";
            for (int pos = 0; pos < q.Trim().Length;)
            {
                Match m = Clause.Match(q, pos);
                if (!m.Success)
                {
                    throw service.Error("Invalid Value: q at " + pos);
                }
                pos = m.Index + m.Length;
                string value = Regex.Replace(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value, @"\\(.)", "$1");
                switch (m.Groups[1].Success ? "parents" : m.Groups[2].Value)
                {
                    case "parents": tests.Add(f => f.Parents.Contains(value)); break;
                    case "name": tests.Add(f => f.Name == value); break;
                    case "mimeType": tests.Add(f => f.MimeType == value); break;
                    case "trashed" when m.Groups[4].Success: tests.Add(f => (f.Trashed == true) == (m.Groups[4].Value == "true")); break;
                    default: throw service.Error("Invalid Value: q clause " + m.Value);
                }
            }
            return f => tests.All(t => t(f));
        }
    }
}
