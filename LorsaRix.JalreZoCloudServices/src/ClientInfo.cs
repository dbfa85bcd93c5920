using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using LorsaRix.MelveRio;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// The application's registration with one provider. The id and secret are kept in clear text
    /// ("Ct"), so an entry never passes a check that requires protected values.
    /// </summary>
    public class ClientInfo<T>
    {
        public T Provider { get; set; }
        public string AppName { get; set; }
        public string ClientIdCt { get; set; }
        public string ClientSecretCt { get; set; }

        /// <summary>
        /// Needs a client id and an application name (the name also names the token cache
        /// folder), and a secret when requireSecret is set.
        /// </summary>
        public bool IsValid(bool requireSecret, bool requireProtection)
        {
            return !string.IsNullOrEmpty(ClientIdCt) && !string.IsNullOrEmpty(AppName)
                && (!requireSecret || !string.IsNullOrEmpty(ClientSecretCt)) && !requireProtection;
        }
    }

    /// <summary>
    /// Client entries by provider. No ids are kept in code: on first lookup the entries are read
    /// once from <see cref="FilePath"/>, a JSON array such as
    /// [{"Provider":"Google","AppName":"BeldaZa","ClientIdCt":"…","ClientSecretCt":"…"}].
    /// Entries given to <see cref="Add"/> win over those of the file.
    /// </summary>
    public static class ClientInfoCollection<T>
    {
        private static readonly Dictionary<T, ClientInfo<T>> entries = new Dictionary<T, ClientInfo<T>>();
        private static bool loaded;

        /// <summary>
        /// cloud-clients.json in the company folder of the user's application data, the parent of
        /// AppInfo.UserDirectory.
        /// </summary>
        public static string FilePath => Path.GetFullPath(Path.Combine(AppInfo.GetInstance().UserDirectory, "..", "cloud-clients.json"));

        public static void Add(ClientInfo<T> clientInfo)
        {
            lock (entries)
            {
                entries[clientInfo.Provider] = clientInfo;
            }
        }

        /// <summary>
        /// Returns null when no entry exists for the provider.
        /// </summary>
        public static ClientInfo<T> Get(T provider)
        {
            lock (entries)
            {
                if (!loaded)
                {
                    loaded = true;
                    if (File.Exists(FilePath))
                    {
                        var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
                        foreach (ClientInfo<T> ci in JsonSerializer.Deserialize<List<ClientInfo<T>>>(File.ReadAllText(FilePath), options) ?? new List<ClientInfo<T>>())
                        {
                            entries.TryAdd(ci.Provider, ci);
                        }
                    }
                }
                return entries.TryGetValue(provider, out ClientInfo<T> result) ? result : null;
            }
        }
    }
}
