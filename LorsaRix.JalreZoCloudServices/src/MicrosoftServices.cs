/*
 * Implements the shared CloudServices calendar, contact, OneDrive file and mail operations against
 * Microsoft Graph, signing the user in through MSAL. Every request goes through the lazily built
 * Client, whose authentication delegate asks GetTokenForUserAsync for a token before each call:
 * silently from the cache first, then by an interactive prompt. The constructor attaches a
 * file-backed MSAL token cache kept in a per-app folder under local application data, and drops
 * that cache if its helper can't be loaded. Single-item lookups turn a Graph ItemNotFound error
 * into null, and the event, contact and folder listings follow NextPageRequest through every page.
 * SignOut removes the accounts, deletes the cache file and discards the shared client and token,
 * so the next request signs in again.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using LorsaRix.MelveRio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace LorsaRix.JalreZoCloudServices
{
    public class MicrosoftServices : CloudServices
    {
        // Constants
        private const string PublicClientApplicationAuthority = "https://login.microsoftonline.com/common";
        private const string GraphServiceClientBaseUrl = "https://graph.microsoft.com/v1.0";
        private const string Bearer = "Bearer";

        /// <summary>
        /// MSAL public client, assigned exactly once in the constructor, either with the file cache
        /// or, in the catch branches, without it.
        /// </summary>
        private readonly PublicClientApplication identityClientApp;

        // Fields
        private readonly string[] scopes = { "Calendars.ReadWrite", "Contacts.ReadWrite", "Files.ReadWrite", "Directory.ReadWrite.All", "Mail.Send" };

        /// <summary>
        /// Last access token obtained; GetTokenForUserAsync overwrites it on every request and
        /// SignOut clears it, so it is never reused on its own.
        /// </summary>
        private string tokenForUser;
        /// <summary>
        /// Per-app folder holding the token cache file; SignOut deletes the file from here.
        /// </summary>
        private readonly string _cacheDir;

        /// <summary>
        /// File name inside _cacheDir where TokenCacheHelper writes the serialized MSAL cache.
        /// </summary>
        private const string cacheFileName = "msalcache";

        /// <summary>
        /// Static, so every MicrosoftServices instance in the process shares one client, and its
        /// token delegate runs on the instance that first built it.
        /// </summary>
        private static GraphServiceClient graphClient;
        /// <summary>
        /// Built on first access and rebuilt after SignOut sets the field to null; the delegate
        /// runs for each outgoing request and stamps its Authorization header.
        /// </summary>
        public GraphServiceClient Client => graphClient ?? (graphClient = new GraphServiceClient(GraphServiceClientBaseUrl, new DelegateAuthenticationProvider(
                async requestMessage =>
                {
                    // Awaited per request, so a token is fetched again before every Graph call
                    // rather than taken from tokenForUser.
                    var token = await GetTokenForUserAsync();
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue(Bearer, token);
                })));

        // Constructor
        public MicrosoftServices(ClientInfo<CloudType> clientInfo, ServiceTypes serviceTypes) : base(clientInfo, serviceTypes)
        {
            // Only the client ID is used below, so neither a secret nor protection is demanded;
            // invalid info fails before any folder is created.
            if (!clientInfo.IsValid(requireSecret: false, requireProtection: false))
                throw new ArgumentException("Invalid client information");

            try
            {
                // For AppName "Foo" this is the "Foo" folder under the user's local application
                // data; it is created if missing.
                _cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _clientInfo.AppName);
                if (!Directory.Exists(_cacheDir))
                    Directory.CreateDirectory(_cacheDir);

                // GetUserCache keeps one static TokenCache and overwrites its stored file path on
                // each call, so all instances share that cache and the path given last.
                identityClientApp = new PublicClientApplication(
                    _clientInfo.ClientIdCt,
                    PublicClientApplicationAuthority, 
                    TokenCacheHelper.GetUserCache(Path.Combine(_cacheDir, cacheFileName)));
            }
            catch (TypeLoadException x) when (x.Message.Contains("TokenCacheExtensions"))
            {
                // When the cache helper's TokenCacheExtensions type can't load, the client is
                // built without TokenCacheHelper's cache, so the msalcache file is not attached.
                identityClientApp = new PublicClientApplication(_clientInfo.ClientIdCt, PublicClientApplicationAuthority);
            }
            catch (MissingMethodException x) when (x.Message.Contains("TokenCacheExtensions"))
            {
                // Same fallback when a TokenCacheExtensions method is missing.
                identityClientApp = new PublicClientApplication(_clientInfo.ClientIdCt, PublicClientApplicationAuthority);
            }
        }       

        #region Authenticate
        // Get an Access Token for the user who is signed in
        private async Task<string> GetTokenForUserAsync()
        {
            // First cached account, or null when no one has signed in yet.
            var firstAccount = (await identityClientApp.GetAccountsAsync()).FirstOrDefault();

            try
            {
                // Silent acquisition from the cache; when MSAL reports that user interaction is
                // needed, the catch below prompts instead. Other exceptions propagate to the Graph
                // request.
                var authenticationResult = await identityClientApp.AcquireTokenSilentAsync(scopes, firstAccount);
                tokenForUser = authenticationResult.AccessToken;
            }
            catch (MsalUiRequiredException)
            {
                // Interactive sign-in for the same scopes, passing the cached account when there
                // is one.
                var authenticationResult = await identityClientApp.AcquireTokenAsync(scopes, firstAccount);
                tokenForUser = authenticationResult.AccessToken;
            }
            return tokenForUser;
        }

        public override async Task SignOut()
        {
            // Accounts are removed before the file is deleted, since a changed cache is written
            // back to the file by TokenCacheHelper's after-access handler and deleting first would
            // let that write recreate it.
            var accounts = await identityClientApp.GetAccountsAsync();
            foreach (var acct in accounts)
                await identityClientApp.RemoveAsync(acct);

            var cacheFilePath = Path.Combine(_cacheDir, cacheFileName);
            if (File.Exists(cacheFilePath))
                File.Delete(cacheFilePath);

            // The next Client access builds a new client.
            graphClient = null;
            tokenForUser = null;
        }
        #endregion

        #region Calendar
        /// <summary>
        /// Only the first response page is read here; each calendar becomes a NameId tagged
        /// Calendar.
        /// </summary>
        public override async Task<List<NameId>> GetCalendarList()
        {
            var ret = new List<NameId>();
            var myCals = await Client.Me.Calendars.Request().GetAsync();
            foreach (var cal in myCals)
            {
                ret.Add(new NameId(cal.Name, cal.Id, NameIdType.Calendar));
            }
            return ret;
        }

        public override async Task<CommonCalendar> GetCalendar(string calendarId)
        {
            try
            {
                return CommonConverters.FromCloud(await Client.Me.Calendars[calendarId].Request().GetAsync());
            }
            catch (ServiceException x)
            {
                // Missing calendar gives null; any other service error is rethrown unchanged.
                if (x.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                    return null;
                throw;                
            }
        }

        public override async Task<CommonCalendar> CreateCalendar(CommonCalendar cc)
        {
            return CommonConverters.FromCloud(await Client.Me.Calendars.Request().AddAsync(CommonConverters.ToMicrosoftCalendar(cc)));
        }

        public override async Task<List<CommonEvent>> GetEvents(string calendarId)
        {
            var cevents = new List<CommonEvent>();
            // Each page's NextPageRequest is followed until it is null, so all events are returned.
            var mevents = await Client.Me.Calendars[calendarId].Events.Request().GetAsync();
            // Converts the current page, then stops once Graph returns no next-page request.
            do
            {
                foreach (var mevent in mevents)
                {
                    cevents.Add(CommonConverters.FromCloud(mevent));
                }

                if (mevents.NextPageRequest == null)
                    break;

                mevents = await mevents.NextPageRequest.GetAsync();
            } while (true);
            return cevents;
        }

        /// <summary>
        /// Delegates with a null calendar ID, which the overload below does not use.
        /// </summary>
        public async Task<CommonEvent> GetEvent(string eventId)
        {
            return await GetEvent(null, eventId);
        }

        /// <summary>
        /// calendarId is not used; the event is fetched from the user's events by its ID alone, and
        /// ItemNotFound gives null.
        /// </summary>
        public override async Task<CommonEvent> GetEvent(string calendarId, string eventId)
        {
            try
            {
                return CommonConverters.FromCloud(await Client.Me.Events[eventId].Request().GetAsync());
            }
            catch (ServiceException x)
            {
                if (x.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                    return null;
                throw;
            }
        }

        public override Task<CommonEvent> CreateEvent(string calendarId, CommonEvent ce)
        {
            throw new NotSupportedException();
        }

        public override Task<CommonEvent> UpdateEvent(string calendarId, CommonEvent ce)
        {
            throw new NotSupportedException();
        }

        public override Task DeleteEvent(string calendarId, string eventId)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Contacts
        public override async Task<List<CommonContact>> GetContacts()
        {
            var ret = new List<CommonContact>();
            var contacts = await Client.Me.Contacts.Request().GetAsync();                        
            // Same paging loop as GetEvents, collecting every contact across all pages.
            do
            {
                foreach (var mc in contacts)
                {                    
                    ret.Add(CommonConverters.FromCloud(mc));
                }
                if (contacts.NextPageRequest == null)
                    break;

                contacts = await contacts.NextPageRequest.GetAsync();
            } while (true);
            return ret;
        }

        public override async Task<CommonContact> GetContact(string contactId)
        {
            try
            {
                return CommonConverters.FromCloud(await Client.Me.Contacts[contactId].Request().GetAsync());
            }
            catch (ServiceException x)
            {
                if (x.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                    return null;
                throw;
            }
        }

        public override async Task<CommonContact> CreateContact(CommonContact cc)
        {            
            return CommonConverters.FromCloud(await Client.Me.Contacts.Request().AddAsync(CommonConverters.ToMicrosoftContact(cc)));
        }

        /// <summary>
        /// Two requests: the stored contact is read so CreateContactPatch can build a patch from it
        /// and cc. cc.Id must name an existing contact, since a missing one throws ServiceException
        /// here instead of returning null.
        /// </summary>
        public override async Task<CommonContact> UpdateContact(CommonContact cc)
        {
            var old = await Client.Me.Contacts[cc.Id].Request().GetAsync();
            var patch = CommonConverters.CreateContactPatch(cc, old);
            return CommonConverters.FromCloud(await Client.Me.Contacts[cc.Id].Request().UpdateAsync(patch));
        }

        public override async Task DeleteContact(string contactId)
        {
            // Errors, including a missing contact, propagate to the caller.
            await Client.Me.Contacts[contactId].Request().DeleteAsync();
        }
        #endregion

        #region OneDrive
        public override async Task<CommonFolderInfo> GetFolderInfo(string path)
        {
            try
            {
                // The item must be a folder carrying a modified time, since Folder.ChildCount and
                // LastModifiedDateTime are read with .Value; a missing item gives null.
                var item = await Client.Me.Drive.Root.ItemWithPath(path).Request().GetAsync();
                return new CommonFolderInfo
                {
                    Id = item.Id,
                    Name = item.Name,
                    Path = item.ParentReference.Path + "/" + item.Name,
                    ChildCount = item.Folder.ChildCount.Value,
                    LastModifiedTime = item.LastModifiedDateTime.Value
                };
            }
            catch (ServiceException x)
            {
                if (x.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                    return null;
                throw;
            }
        }

        public override async Task<CommonFileInfo> GetFileInfo(string path)
        {
            try
            {
                var item = await Client.Drive.Root.ItemWithPath(path).Request().GetAsync();
                // Path echoes the argument rather than Graph's parent path; Size, File.Hashes and
                // LastModifiedDateTime are read directly, so the item must be a file.
                return new CommonFileInfo
                {
                    Id = item.Id,
                    Name = item.Name,
                    Path = path,
                    Size = item.Size.Value,
                    LastModifiedTime = item.LastModifiedDateTime.Value,
                    Sha1Hash = item.File.Hashes.Sha1Hash,
                    ShareLink = item.WebUrl
                };
            }
            catch (ServiceException x)
            {
                if (x.IsMatch(GraphErrorCode.ItemNotFound.ToString()))
                    return null;
                throw;
            }
        }

        public override async Task<List<ItemInfo>> ListRoot()
        {
            // Listing "/" keeps child paths from doubling the slash, giving "/a.txt".
            return await ListFolder("/");
        }

        public override async Task<List<ItemInfo>> ListFolder(string path)
        {
            // Every page of children is read, following NextPageRequest until it is null.
            var children = await Client.Me.Drive.Root.ItemWithPath(path).Children.Request().GetAsync();
            var all = children.ToList();
            while (children.NextPageRequest != null)
            {
                children = await children.NextPageRequest.GetAsync();
                all.AddRange(children);
            }
            // A slash is added only when path lacks one: "Docs" with child "a.txt" gives
            // "Docs/a.txt", "Docs/" gives the same.
            return all.Select(x => new ItemInfo
            {
                Path = path + (path.EndsWith("/") ? "" : "/") + x.Name,
                Id = x.Id
            }).ToList();
        }

        public override async Task<string> CreateFolder(string path)
        {
            // Outer slashes are stripped first: "/Docs/Reports/" becomes "Docs/Reports".
            path = path?.Trim('/', '\\');
            // Null, empty or all-slash paths are rejected.
            if (String.IsNullOrEmpty(path))
                throw new ArgumentException("path can not be empty");

            string name = null, parentPath = null;

            // Find the Path and Name using the last occurring /
            var pos = path.LastIndexOfAny(new char[] { '/', '\\' });

            // The path has no folders in it, the name is just path
            if (pos == -1) name = path;

            // The path starts with a /, the name starts after the /
            else if (pos == 0 && path.Length > 1)
                name = path.Substring(1);

            // Path has a single folder
            else if (pos > 0)
            {
                // If the last char is a /, then the path is path without that char, no name
                if (pos == path.Length - 1)
                    name = path.Substring(0, pos);

                // Otherwise, they are all normal
                else
                {
                    // For "Docs/Reports", pos is 4, so parentPath is "Docs" and name is "Reports".
                    parentPath = path.Substring(0, pos);
                    name = path.Substring(pos + 1);
                }
            }
            // A path like "Reports" has pos -1 and keeps parentPath null, so it is created at the
            // root.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("invalid path " + path);

            var driveItem = new DriveItem
            {
                Name = name,
                Folder = new Folder()
            };

            DriveItem ret;
            // With a parent, the folder is added to that folder's children; otherwise to the drive
            // root's.
            if (!String.IsNullOrEmpty(parentPath))
                ret = await Client.Me.Drive.Root.ItemWithPath(parentPath).Children.Request().AddAsync(driveItem);
            else
                ret = await Client.Me.Drive.Root.Children.Request().AddAsync(driveItem);

            // Returns the new folder's ID, or null if AddAsync returned no item.
            return ret?.Id;
        }

        public override async Task<string> Upload(string localPath, string path)
        {
            // The whole local file is streamed in a single PUT to the item's content at path, and
            // the stream is closed afterwards.
            using (var stream = File.Open(localPath, FileMode.Open, FileAccess.Read))
            {
                var res = await Client.Drive.Root.ItemWithPath(path).Content.Request().PutAsync<DriveItem>(stream);
                return res.Id;
            }
        }

        public override async Task<long?> Download(string localPath, string path)
        {
            // The local file is created or truncated before the request is made.
            using (var stream = File.Open(localPath, FileMode.Create, FileAccess.Write))
            using (var source = await Client.Drive.Root.ItemWithPath(path).Content.Request().GetAsync())
            {
                // Rewinds the response stream so the copy starts at its first byte; the returned
                // count is the source stream's Length.
                source.Seek(0, SeekOrigin.Begin);
                source.CopyTo(stream);
                return source.Length;
            }            
        }

        /// <summary>
        /// Any ServiceException, not just a missing item, gives false with its message written to
        /// debug output; other exceptions propagate.
        /// </summary>
        public override async Task<bool> DeleteFile(string path)
        {
            try
            {
                await Client.Me.Drive.Root.ItemWithPath(path).Request().DeleteAsync();
            }
            catch (ServiceException x)
            {
                Debug.WriteLine(x.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region Mail
        public override async Task<string> SendMail(CommonMailMessage cmm)
        {
            // The true argument asks Graph to save the message to Sent Items; a fixed "SENT" is
            // returned instead of a message ID.
            await Client.Me.SendMail(CommonConverters.ToMicrosoftMessage(cmm), true).Request().PostAsync();
            return "SENT";
        }
        #endregion
    }
}
