// Stand-in for Google's generated API client packages (Google.Apis, Google.Apis.Auth and the Drive v3,
// Calendar v3, PeopleService v1 and Gmail v1 clients: not served; Google's sign-in cannot run here).
// Sign-in succeeds at once; every service keeps its data in JSON files under
// $CLOUD_STANDIN_DIR/google (default: <temp>/cloud-stand-in/google), shared by all programs of the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Requests;
using Google.Apis.Util.Store;

namespace Google
{
    public class GoogleApiException : Exception
    {
        public GoogleApiException(string serviceName, string message)
            : base("The service " + serviceName + " has thrown an exception: " + message)
        {
        }
    }
}

namespace Google.Apis
{
    /// <summary>
    /// The local "cloud": one JSON file per kind of data, read and written whole under a lock file,
    /// so two programs on one machine see the same data.
    /// </summary>
    internal static class LocalCloud
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

        internal static string Dir
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("CLOUD_STANDIN_DIR");
                return Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "cloud-stand-in") : root, "google");
            }
        }

        /// <summary>
        /// Runs work on the stored data of the given kind and saves it; the result is handed back as a
        /// copy, as if it had come over the wire.
        /// </summary>
        internal static TR Use<T, TR>(string kind, Func<T, TR> work) where T : new()
        {
            Directory.CreateDirectory(Dir);
            using (FileStream lockFile = Lock())
            {
                string file = Path.Combine(Dir, kind + ".json");
                T data = File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), Options) : new T();
                TR result = work(data);
                File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(data, Options));
                File.Move(file + ".tmp", file, true);
                return JsonSerializer.Deserialize<TR>(JsonSerializer.Serialize(result, Options), Options);
            }
        }

        private static FileStream Lock()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new FileStream(Path.Combine(Dir, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (i < 400)
                {
                    Thread.Sleep(25);
                }
            }
        }

        internal static string NewId() => Guid.NewGuid().ToString("N");
    }
}

namespace Google.Apis.Util.Store
{
    /// <summary>Keeps the signed-in user's token as a file in the stand-in's auth folder.</summary>
    public class FileDataStore
    {
        internal string Folder => Path.Combine(Google.Apis.LocalCloud.Dir, "auth");

        public Task ClearAsync()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Google.Apis.Auth.OAuth2.Flows
{
    public class AuthorizationCodeFlow
    {
        public FileDataStore DataStore { get; } = new FileDataStore();
    }
}

namespace Google.Apis.Auth.OAuth2
{
    public class ClientSecrets { public string ClientId { get; set; } public string ClientSecret { get; set; } }

    public class UserCredential
    {
        internal string UserId;
        internal string[] Scopes;
        internal bool Revoked;

        public AuthorizationCodeFlow Flow { get; } = new AuthorizationCodeFlow();

        internal string TokenFile => Path.Combine(Flow.DataStore.Folder, UserId + ".json");

        internal void SaveToken()
        {
            Directory.CreateDirectory(Flow.DataStore.Folder);
            File.WriteAllText(TokenFile, JsonSerializer.Serialize(new { user = UserId, scopes = Scopes, issued = DateTime.UtcNow }));
            Revoked = false;
        }

        /// <summary>Fails (false) once the stored token was cleared or revoked.</summary>
        public Task<bool> RefreshTokenAsync(CancellationToken taskCancellationToken)
        {
            return Task.FromResult(!Revoked && File.Exists(TokenFile));
        }

        public Task<bool> RevokeTokenAsync(CancellationToken taskCancellationToken)
        {
            Revoked = true;
            if (File.Exists(TokenFile))
            {
                File.Delete(TokenFile);
            }
            return Task.FromResult(true);
        }
    }

    /// <summary>Signs in at once, as if the user had granted every requested scope in the browser.</summary>
    public static class GoogleWebAuthorizationBroker
    {
        public static Task<UserCredential> AuthorizeAsync(ClientSecrets clientSecrets, IEnumerable<string> scopes, string user, CancellationToken taskCancellationToken)
        {
            if (string.IsNullOrEmpty(clientSecrets?.ClientId) || string.IsNullOrEmpty(clientSecrets.ClientSecret) || string.IsNullOrEmpty(user))
            {
                throw new ArgumentException("Client id, client secret and user are required");
            }
            UserCredential credential = new UserCredential { UserId = user, Scopes = scopes.ToArray() };
            credential.SaveToken();
            return Task.FromResult(credential);
        }

        public static Task ReauthorizeAsync(UserCredential userCredential, CancellationToken taskCancellationToken)
        {
            userCredential.SaveToken();
            return Task.CompletedTask;
        }
    }
}

namespace Google.Apis.Services
{
    public abstract class BaseClientService : IDisposable
    {
        private readonly Initializer _initializer;
        private readonly string[] _scopes;

        public class Initializer { public UserCredential HttpClientInitializer { get; set; } public string ApplicationName { get; set; } }

        /// <param name="scopes">The scopes of which the credential must hold one for any request.</param>
        protected BaseClientService(Initializer initializer, params string[] scopes)
        {
            _initializer = initializer;
            _scopes = scopes;
        }

        internal string Name => GetType().Name.Replace("Service", "").ToLowerInvariant();

        internal void Authorize()
        {
            UserCredential credential = _initializer.HttpClientInitializer;
            if (credential == null || credential.Revoked || !credential.Scopes.Intersect(_scopes).Any())
            {
                throw new GoogleApiException(Name, "Request had insufficient authentication scopes.");
            }
        }

        internal GoogleApiException NotFound(string what) => new GoogleApiException(Name, what + " not found.");

        internal GoogleApiException Error(string message) => new GoogleApiException(Name, message);

        /// <summary>Makes a request that runs body when executed.</summary>
        internal TR Request<TR, T>(TR request, Func<TR, T> body) where TR : ClientServiceRequest<T>
        {
            request.Service = this;
            request.Body = () => body(request);
            return request;
        }

        internal ClientServiceRequest<T> Request<T>(Func<T> body) => Request(new ClientServiceRequest<T>(), r => body());

        public void Dispose()
        {
        }
    }
}

namespace Google.Apis.Requests
{
    public class ClientServiceRequest<TResponse>
    {
        internal Google.Apis.Services.BaseClientService Service;
        internal Func<TResponse> Body;

        public Task<TResponse> ExecuteAsync()
        {
            return Task.Run(() =>
            {
                Service.Authorize();
                return Body();
            });
        }
    }
}

namespace Google.Apis.Download
{
    public enum DownloadStatus { NotStarted, Downloading, Completed, Failed }

    public interface IDownloadProgress
    {
        DownloadStatus Status { get; }
    }
}

namespace Google.Apis.Upload
{
    public enum UploadStatus { NotStarted, Starting, Uploading, Completed, Failed }

    public interface IUploadProgress
    {
        UploadStatus Status { get; }
    }
}
