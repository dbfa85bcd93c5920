/*
 * Maps the CloudServices calendar, contact, file and mail operations onto the Google Calendar,
 * People, Drive and Gmail client libraries, converting data both ways through CommonConverters.
 * The constructor turns the requested service types into an OAuth scope list. The first call that
 * needs a client runs SignIn, which stores one UserCredential shared by all four clients. Each
 * client is built once from that credential and cached until SignOut disposes every client and
 * clears the credential. Drive items are found by name: folders only directly under the Drive
 * root, and files by name, optionally inside one such folder.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Gmail.v1;
using Google.Apis.PeopleService.v1;
using Google.Apis.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalendarData = Google.Apis.Calendar.v3.Data;
using GoogleFile = Google.Apis.Drive.v3.Data.File;
using PeopleData = Google.Apis.PeopleService.v1.Data;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// State is the shared credential plus four lazily built service clients. After SignOut the
    /// credential is null, so the next operation signs in again and rebuilds the clients.
    /// </summary>
    public class GoogleServices : CloudServices
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        /// <summary>
        /// Used both as the user key under which AuthorizeAsync stores tokens and as the Gmail
        /// userId in SendMail.
        /// </summary>
        private const string AuthUser = "me";
        /// <summary>
        /// Field mask sent with every People get and list request. The converters only see the
        /// fields named here.
        /// </summary>
        private const string PersonFields = "addresses,biographies,birthdays,emailAddresses,imClients,metadata,names,nicknames,occupations,organizations,phoneNumbers,urls";
        private readonly PathFixer _pathFixer;
        /// <summary>
        /// Same mask with the metadata entry removed, giving
        /// "addresses,biographies,birthdays,emailAddresses,imClients,names,...". UpdateContact
        /// sends it as the update mask, so metadata is read but never written back.
        /// </summary>
        private readonly string UpdatePersonFields = PersonFields.Replace("metadata,", "");
        private UserCredential credential;
        private CalendarService _calendarService;
        private PeopleServiceService _contactService;
        private DriveService _driveService;
        private GmailService _mailService;
        /// <summary>
        /// Filled only by the constructor and read by SignIn. Changing the service types after
        /// sign-in would not change the scopes of the existing credential.
        /// </summary>
        private readonly List<string> scopes = new List<string>();

        public GoogleServices(ClientInfo<CloudType> clientInfo, ServiceTypes serviceTypes) : base(clientInfo, serviceTypes)
        {
            if (!clientInfo.IsValid(true, false))
            {
                throw new ArgumentException("Invalid client information");
            }
            _pathFixer = new PathFixer(false);

            // Each included service type adds its own scopes: Contacts and Files add two each, and
            // the others add one. If no type is included, SignIn requests an empty scope list.
            if (IsServiceIncluded(ServiceTypes.Calendar))
            {
                scopes.Add(CalendarService.Scope.Calendar);
            }
            if (IsServiceIncluded(ServiceTypes.Contacts))
            {
                scopes.Add(PeopleServiceService.Scope.Contacts);
                scopes.Add(PeopleServiceService.Scope.UserinfoProfile);
            }
            if (IsServiceIncluded(ServiceTypes.Files))
            {
                scopes.Add(DriveService.Scope.Drive);
                scopes.Add(DriveService.Scope.DriveMetadata);
            }
            if (IsServiceIncluded(ServiceTypes.Email))
            {
                scopes.Add(GmailService.Scope.MailGoogleCom);
            }
            if (IsServiceIncluded(ServiceTypes.SendEmail))
            {
                scopes.Add(GmailService.Scope.GmailSend);
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. For example, O'Brien becomes O\'Brien. A null input returns null,
        /// which the query concatenations treat as empty text.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Obtains the credential for the scopes built in the constructor. It then tries a token
        /// refresh and falls back to a full reauthorization when the refresh reports false. Every
        /// Get...Service method calls this while credential is null.
        /// </summary>
        private async Task SignIn()
        {
            Task<UserCredential> authTask = GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
            {
                ClientId = _clientInfo.ClientIdCt,
                ClientSecret = _clientInfo.ClientSecretCt
            },
            scopes,
            AuthUser,
            CancellationToken.None);
            // The wait is synchronous and blocks the calling thread for up to one minute while the
            // user completes authorization. If the task faults, Wait throws an AggregateException
            // that wraps the error instead of returning false.
            if (authTask.Wait(TimeSpan.FromMinutes(1)))
            {
                credential = authTask.Result;
            }
            else
            {
                throw new TimeoutException();
            }

            // A refresh that returns false sends the user through the authorization flow again for
            // the same credential.
            if (!await credential.RefreshTokenAsync(CancellationToken.None))
            {
                await GoogleWebAuthorizationBroker.ReauthorizeAsync(credential, CancellationToken.None);
            }
        }

        /// <summary>
        /// The pattern used by all four getters: sign in if needed, then create the client once
        /// with the shared credential and the configured application name. Later calls return the
        /// cached instance.
        /// </summary>
        public async Task<CalendarService> GetCalendarService()
        {
            if (credential == null)
            {
                await SignIn();
            }

            if (_calendarService == null)
            {
                _calendarService = new CalendarService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = _clientInfo.AppName
                });
            }

            return _calendarService;
        }

        public async Task<PeopleServiceService> GetContactService()
        {
            if (credential == null)
            {
                await SignIn();
            }

            if (_contactService == null)
            {
                _contactService = new PeopleServiceService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = _clientInfo.AppName
                });
            }

            return _contactService;
        }

        public async Task<DriveService> GetDriveService()
        {
            if (credential == null)
            {
                await SignIn();
            }

            if (_driveService == null)
            {
                _driveService = new DriveService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = _clientInfo.AppName
                });
            }

            return _driveService;
        }

        public async Task<GmailService> GetMailService()
        {
            if (credential == null)
            {
                await SignIn();
            }

            if (_mailService == null)
            {
                _mailService = new GmailService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = _clientInfo.AppName
                });
            }

            return _mailService;
        }

        /// <summary>
        /// If no credential exists yet, this signs in first so there is a credential whose stored
        /// tokens can be cleared. That means signing out while signed out can start the
        /// authorization flow.
        /// </summary>
        public override async Task SignOut()
        {
            if (credential == null)
            {
                await SignIn();
            }

            // The stored tokens are cleared before revocation is attempted, so local tokens are
            // gone even if the revoke call fails.
            await credential.Flow.DataStore.ClearAsync();
            try
            {
                await credential.RevokeTokenAsync(CancellationToken.None);
            }
            catch (Exception xcp)
            {
                // A failed revocation is only logged, and sign-out continues with resetting the
                // local state.
                MelveRio.Alerts.Debug(xcp);
            }

            // Clearing the credential and disposing every client makes the next operation call
            // SignIn and build fresh clients.
            credential = null;
            _calendarService?.Dispose();
            _calendarService = null;
            _contactService?.Dispose();
            _contactService = null;
            _mailService?.Dispose();
            _mailService = null;
            _driveService?.Dispose();
            _driveService = null;
        }

        /// <summary>
        /// Makes one CalendarList request and then one Calendars.Get per entry. Three calendars
        /// therefore cost four requests. No page token is passed, so only the entries returned in
        /// that first response are listed.
        /// </summary>
        public override async Task<List<MelveRio.NameId>> GetCalendarList()
        {
            CalendarService calendarService = await GetCalendarService();
            List<MelveRio.NameId> calendarList = new List<MelveRio.NameId>();
            foreach (Google.Apis.Calendar.v3.Data.CalendarListEntry entry in (await calendarService.CalendarList.List().ExecuteAsync()).Items)
            {
                Google.Apis.Calendar.v3.Data.Calendar calendar = await calendarService.Calendars.Get(entry.Id).ExecuteAsync();
                calendarList.Add(new MelveRio.NameId(calendar.Summary, calendar.Id));
            }
            return calendarList;
        }

        /// <summary>
        /// Returns null only when the API error message contains "not found" in any letter case.
        /// All other API errors propagate to the caller.
        /// </summary>
        public override async Task<CommonCalendar> GetCalendar(string calendarId)
        {
            CalendarService calendarService = await GetCalendarService();
            CalendarData.Calendar cal;
            try
            {
                cal = await calendarService.Calendars.Get(calendarId).ExecuteAsync();
            }
            catch (Google.GoogleApiException xcp) when (xcp.Message.ToLowerInvariant().Contains("not found"))
            {
                return null;
            }

            return CommonConverters.FromCloud(cal);
        }

        public override async Task<CommonCalendar> CreateCalendar(CommonCalendar cc)
        {
            CalendarService calendarService = await GetCalendarService();
            CalendarData.Calendar gc = await calendarService.Calendars.Insert(CommonConverters.ToGoogleCalendar(cc)).ExecuteAsync();
            return CommonConverters.FromCloud(gc);
        }

        /// <summary>
        /// Requests pages until the returned NextPageToken is empty, appending each converted event
        /// in API order.
        /// </summary>
        public override async Task<List<CommonEvent>> GetEvents(string calendarId)
        {
            CalendarService calendarService = await GetCalendarService();
            List<CommonEvent> eventList = new List<CommonEvent>();
            Google.Apis.Calendar.v3.EventsResource.ListRequest eventListRequest = calendarService.Events.List(calendarId);
            eventListRequest.PageToken = null;
            CalendarData.Events response;
            do
            {
                response = await eventListRequest.ExecuteAsync();
                foreach (CalendarData.Event ge in response.Items)
                {
                    eventList.Add(CommonConverters.FromCloud(ge));
                }

                eventListRequest.PageToken = response.NextPageToken;
            }
            while (!string.IsNullOrEmpty(eventListRequest.PageToken));

            return eventList;
        }
        /// <summary>
        /// Uses the same message-text test as GetCalendar: a not-found error gives null, and other
        /// errors propagate.
        /// </summary>
        public override async Task<CommonEvent> GetEvent(string calendarId, string eventId)
        {
            CalendarService calendarService = await GetCalendarService();
            CalendarData.Event ge;
            try
            {
                ge = await calendarService.Events.Get(calendarId, eventId).ExecuteAsync();
            }
            catch (Google.GoogleApiException xcp) when (xcp.Message.ToLowerInvariant().Contains("not found"))
            {
                return null;
            }

            return CommonConverters.FromCloud(ge);
        }
        public override async Task<CommonEvent> CreateEvent(string calendarId, CommonEvent ce)
        {
            CalendarService calendarService = await GetCalendarService();
            CalendarData.Event ge = await calendarService.Events.Insert(CommonConverters.ToGoogleEvent(ce), calendarId).ExecuteAsync();
            return CommonConverters.FromCloud(ge);
        }

        /// <summary>
        /// Read-modify-write update: fetches the current event by ce.Id, merges ce into it, then
        /// sends the whole merged event back. ce.Id must identify an existing event in calendarId,
        /// otherwise the first Get throws.
        /// </summary>
        public override async Task<CommonEvent> UpdateEvent(string calendarId, CommonEvent ce)
        {
            CalendarService calendarService = await GetCalendarService();
            CalendarData.Event ge = await calendarService.Events.Get(calendarId, ce.Id).ExecuteAsync();
            ge = CommonConverters.UpdateEvent(ce, ge, false);

            ge = await calendarService.Events.Update(ge, calendarId, ce.Id).ExecuteAsync();
            return CommonConverters.FromCloud(ge);
        }

        /// <summary>
        /// No not-found handling here, so deleting a missing event surfaces the API error.
        /// </summary>
        public override async Task DeleteEvent(string calendarId, string eventId)
        {
            CalendarService calendarService = await GetCalendarService();
            await calendarService.Events.Delete(calendarId, eventId).ExecuteAsync();
        }

        /// <summary>
        /// Lists the signed-in user's connections page by page. A page with no contacts has
        /// Connections set to null, which is treated as an empty list.
        /// </summary>
        public override async Task<List<CommonContact>> GetContacts()
        {
            PeopleServiceService contactService = await GetContactService();
            List<CommonContact> contactList = new List<CommonContact>();
            PeopleResource.ConnectionsResource.ListRequest r = contactService.People.Connections.List("people/me");
            r.PersonFields = PersonFields;
            PeopleData.ListConnectionsResponse response;
            do
            {
                response = await r.ExecuteAsync();
                foreach (PeopleData.Person connection in response.Connections ?? new List<PeopleData.Person>())
                {
                    contactList.Add(CommonConverters.FromCloud(connection));
                }

                // The next request reuses r with this token. The loop ends when a response carries
                // no NextPageToken.
                r.PageToken = response.NextPageToken;
            }
            while (!string.IsNullOrEmpty(response.NextPageToken));

            return contactList;
        }

        /// <summary>
        /// Unlike GetCalendar and GetEvent, a missing contact is not mapped to null here, so the
        /// API error reaches the caller.
        /// </summary>
        public override async Task<CommonContact> GetContact(string contactId)
        {
            PeopleServiceService contactService = await GetContactService();
            PeopleResource.GetRequest getRequest = contactService.People.Get(contactId);
            getRequest.PersonFields = PersonFields;
            PeopleData.Person gc = await getRequest.ExecuteAsync();
            return CommonConverters.FromCloud(gc);
        }

        public override async Task<CommonContact> CreateContact(CommonContact cc)
        {
            PeopleServiceService contactService = await GetContactService();
            PeopleData.Person gc = await contactService.People.CreateContact(CommonConverters.ToGoogleContact(cc)).ExecuteAsync();
            return CommonConverters.FromCloud(gc);
        }

        /// <summary>
        /// Fetches the stored person with the full field mask, merges cc into it, and updates with
        /// the mask that leaves out metadata. cc.Id must be the person resource name used by
        /// People.Get.
        /// </summary>
        public override async Task<CommonContact> UpdateContact(CommonContact cc)
        {
            PeopleServiceService contactService = await GetContactService();
            PeopleResource.GetRequest getRequest = contactService.People.Get(cc.Id);
            getRequest.PersonFields = PersonFields;
            PeopleData.Person gc = await getRequest.ExecuteAsync();
            gc = CommonConverters.UpdateContact(cc, gc);
            PeopleResource.UpdateContactRequest updateRequest = contactService.People.UpdateContact(gc, cc.Id);
            updateRequest.UpdatePersonFields = UpdatePersonFields;
            gc = await updateRequest.ExecuteAsync();
            return CommonConverters.FromCloud(gc);
        }

        public override async Task DeleteContact(string contactId)
        {
            PeopleServiceService contactService = await GetContactService();
            PeopleResource.DeleteContactRequest deleteRequest = contactService.People.DeleteContact(contactId);
            await deleteRequest.ExecuteAsync();
        }

        /// <summary>
        /// Finds a non-trashed folder with this exact name directly under the Drive root. For
        /// "Docs" the query is "'root' in parents and mimeType='application/vnd.google-apps.folder'
        /// and name='Docs' and trashed=false". If several folders match, the first returned wins.
        /// If none match, the result is null.
        /// </summary>
        private async Task<string> GetFolderId(string dir)
        {
            DriveService driveService = await GetDriveService();
            FilesResource.ListRequest fileListRequest = driveService.Files.List();
            fileListRequest.Q = "'root' in parents and mimeType='" + FolderMimeType + "' and name='" + EscapeQueryValue(dir) + "' and trashed=false";
            fileListRequest.Fields = "files(id)";
            GoogleFile f = (await fileListRequest.ExecuteAsync()).Files.FirstOrDefault();
            return f?.Id;
        }

        /// <summary>
        /// The stripped path is used as a single folder name that must sit directly under the root.
        /// Nested paths are not walked segment by segment, so the returned Path is just that
        /// folder's name.
        /// </summary>
        public override async Task<CommonFolderInfo> GetFolderInfo(string path)
        {
            string dir = _pathFixer.Strip(path, true);
            DriveService driveService = await GetDriveService();
            FilesResource.ListRequest fileListRequest = driveService.Files.List();
            fileListRequest.Q = "'root' in parents and mimeType='" + FolderMimeType + "' and name='" + EscapeQueryValue(dir) + "' and trashed=false";
            fileListRequest.Fields = "files(id, name, modifiedTime, createdTime)";
            GoogleFile gf = (await fileListRequest.ExecuteAsync()).Files.FirstOrDefault();
            if (gf == null)
            {
                return null;
            }

            return new CommonFolderInfo
            {
                Id = gf.Id,
                Path = gf.Name,
                Created = gf.CreatedTime.HasValue ? gf.CreatedTime.Value : null,
                Updated = gf.ModifiedTime.HasValue ? gf.ModifiedTime.Value : null
            };
        }

        /// <summary>
        /// With a parent, the file must be inside that root-level folder, and a missing parent
        /// gives null. Without a parent, the query has no parents clause, so a same-named file
        /// anywhere in the Drive can match. The first match is taken.
        /// </summary>
        public override async Task<CommonFileInfo> GetFileInfo(string path)
        {
            (string parent, string file) = _pathFixer.Split(path);
            DriveService driveService = await GetDriveService();
            string parentId = null;
            if (!string.IsNullOrEmpty(parent))
            {
                parentId = await GetFolderId(parent);
                if (string.IsNullOrEmpty(parentId))
                {
                    return null;
                }
            }

            FilesResource.ListRequest fileListRequest = driveService.Files.List();
            fileListRequest.Q = "name='" + EscapeQueryValue(file) + "' and trashed=false";
            if (!string.IsNullOrEmpty(parentId))
            {
                fileListRequest.Q = "'" + EscapeQueryValue(parentId) + "' in parents and " + fileListRequest.Q;
            }

            fileListRequest.Fields = "files(id, name, modifiedTime, createdTime, size)";
            GoogleFile gf = (await fileListRequest.ExecuteAsync()).Files.FirstOrDefault();
            if (gf == null)
            {
                return null;
            }

            return new CommonFileInfo
            {
                Id = gf.Id,
                Path = gf.Name,
                Created = gf.CreatedTime.HasValue ? gf.CreatedTime.Value : null,
                Updated = gf.ModifiedTime.HasValue ? gf.ModifiedTime.Value : null,
                Size = gf.Size
            };
        }

        public override async Task<List<ItemInfo>> ListRoot()
        {
            return await ListFolder("/");
        }

        /// <summary>
        /// "/" maps to Drive's root alias. Any other path must name a folder directly under the
        /// root, otherwise DirectoryNotFoundException is thrown.
        /// </summary>
        public override async Task<List<ItemInfo>> ListFolder(string path)
        {
            DriveService driveService = await GetDriveService();
            string parentId;
            if (string.Equals(path, "/"))
            {
                parentId = "root";
            }
            else
            {
                string dir = _pathFixer.Strip(path, true);
                parentId = await GetFolderId(dir);
                if (string.IsNullOrEmpty(parentId))
                {
                    throw new DirectoryNotFoundException(path + " not found");
                }
            }

            FilesResource.ListRequest fileListRequest = driveService.Files.List();
            // Every page of results is read, following NextPageToken. Items carry id and name only,
            // without times or size.
            fileListRequest.Q = "'" + EscapeQueryValue(parentId) + "' in parents and trashed=false";
            fileListRequest.Fields = "nextPageToken, files(id, name, mimeType)";
            FileList response = await fileListRequest.ExecuteAsync();
            var files = response.Files.ToList();
            while (!string.IsNullOrEmpty(response.NextPageToken))
            {
                fileListRequest.PageToken = response.NextPageToken;
                response = await fileListRequest.ExecuteAsync();
                files.AddRange(response.Files);
            }

            List <ItemInfo>result = new List<ItemInfo>();
            foreach (GoogleFile gf in files)
            {
                // Items whose MIME type is the Drive folder type become folder infos. Everything
                // else, including non-folder Google documents, becomes a file info.
                if (gf.MimeType == FolderMimeType)
                {
                    result.Add(new CommonFolderInfo { Id = gf.Id, Path = gf.Name });
                }
                else
                {
                    result.Add(new CommonFileInfo { Id = gf.Id, Path = gf.Name });
                }
            }

            return result;
        }

        /// <summary>
        /// The folder is created without parents, so it lands in the root. Its name is not checked
        /// first, so repeated calls with the same path create separate folders with the same name.
        /// Returns the new folder's id.
        /// </summary>
        public override async Task<string> CreateFolder(string path)
        {
            string dir = _pathFixer.Strip(path, true);
            DriveService driveService = await GetDriveService();
            GoogleFile body = new GoogleFile
            {
                Name = dir,
                MimeType = FolderMimeType
            };
            FilesResource.CreateRequest request = driveService.Files.Create(body);
            request.Fields = "id";
            GoogleFile createdFile = await request.ExecuteAsync();
            return createdFile.Id;
        }

        public override async Task<string> Upload(string localPath, string path)    // defaults to setting the content type as "application/octet-stream"
        {
            return await Upload(localPath, path, "application/octet-stream");
        }

        /// <summary>
        /// If the parent folder is not found, folderId stays empty, no Parents are set, and the new
        /// file is created in the root. In that case GetFileInfo has already returned null, so
        /// nothing is deleted.
        /// </summary>
        public async Task<string> Upload(string localPath, string path, string mimeType)
        {
            DriveService driveService = await GetDriveService();

            // An existing file at the target path is deleted once the new upload has succeeded, so
            // the path keeps a single copy and a failed upload leaves the old file in place.
            CommonFileInfo remoteFileInfo = await GetFileInfo(path);

            (string parent, string file) = _pathFixer.Split(path);
            string folderId = "";
            if (!string.IsNullOrEmpty(parent))
            {
                folderId = await GetFolderId(parent);
            }
            var body = new GoogleFile()
            {
                Name = file,
            };

            if (!string.IsNullOrEmpty(folderId))
            {
                body.Parents = new List<string> { folderId };
            }

            // Opening the local file happens before any Drive request, so a missing or unreadable
            // local file throws before anything is uploaded.
            using (FileStream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
            {
                FilesResource.CreateMediaUpload request = driveService.Files.Create(body, stream, mimeType);
                request.Fields = "id";
                // UploadAsync reports failure through its returned progress, not by throwing.
                Google.Apis.Upload.IUploadProgress progress = await request.UploadAsync();
                if (progress.Status == Google.Apis.Upload.UploadStatus.Failed)
                {
                    throw new InvalidOperationException("Upload failed");
                }

                if (!string.IsNullOrEmpty(remoteFileInfo?.Id))
                {
                    FilesResource.DeleteRequest deleteFileRequest = driveService.Files.Delete(remoteFileInfo.Id);
                    await deleteFileRequest.ExecuteAsync();
                }
                // ResponseBody is filled because Fields was set to "id". The returned value is the
                // new file's id, which differs from any deleted file's id.
                return request.ResponseBody.Id;
            }
        }

        /// <summary>
        /// The content is downloaded fully into memory before the local file is opened. A failed
        /// download therefore throws without creating or truncating localPath. The returned size
        /// comes from the earlier metadata lookup, not from the bytes written.
        /// </summary>
        public override async Task<long?> Download(string localPath, string path)
        {
            CommonFileInfo fi = await GetFileInfo(path);
            if (string.IsNullOrEmpty(fi?.Id))
            {
                throw new FileNotFoundException(path + " not found");
            }

            DriveService driveService = await GetDriveService();
            using (MemoryStream memStream = new MemoryStream())
            {
                Google.Apis.Download.IDownloadProgress response = await driveService.Files.Get(fi.Id).DownloadAsync(memStream);
                if (response.Status == Google.Apis.Download.DownloadStatus.Failed)
                {
                    throw new InvalidOperationException("Download failed");
                }

                using (FileStream fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                {
                    memStream.Seek(0, SeekOrigin.Begin);
                    memStream.CopyTo(fileStream);
                }

                return fi.Size;
            }
        }

        /// <summary>
        /// Returns false when the path resolves to no file. Otherwise Files.Delete removes the file
        /// permanently rather than moving it to the trash.
        /// </summary>
        public override async Task<bool> DeleteFile(string path)
        {
            CommonFileInfo fi = await GetFileInfo(path);
            if (string.IsNullOrEmpty(fi?.Id))
            {
                return false;
            }

            DriveService driveService = await GetDriveService();
            FilesResource.DeleteRequest deleteFileRequest = driveService.Files.Delete(fi.Id);
            await deleteFileRequest.ExecuteAsync();
            return true;
        }

        /// <summary>
        /// Sends as the signed-in user. The returned string is the sent message's label ids joined
        /// with single spaces, not a message id.
        /// </summary>
        public override async Task<string> SendMail(CommonMailMessage cmm)
        {
            GmailService gmailService = await GetMailService();
            Google.Apis.Gmail.v1.Data.Message result = await gmailService.Users.Messages.Send(CommonConverters.ToGoogleMessage(cmm), AuthUser).ExecuteAsync();
            return string.Join(" ", result.LabelIds);
        }
    }
}
