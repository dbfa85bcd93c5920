using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// Base of every provider: holds the client information and the services chosen at creation,
    /// and declares the calendar, contact, file and mail calls each provider implements.
    /// </summary>
    public abstract class CloudServices<T>
    {
        protected readonly ClientInfo<T> _clientInfo;
        private readonly ServiceTypes _serviceTypes;

        protected CloudServices(ClientInfo<T> clientInfo, ServiceTypes serviceTypes)
        {
            _clientInfo = clientInfo;
            _serviceTypes = serviceTypes;
        }

        /// <summary>
        /// True when any bit of st was among the service types given at creation.
        /// </summary>
        protected bool IsServiceIncluded(ServiceTypes st) => (_serviceTypes & st) != 0;

        public abstract Task SignOut();

        public abstract Task<List<LorsaRix.MelveRio.NameId>> GetCalendarList();
        public abstract Task<CommonCalendar> GetCalendar(string calendarId);
        public abstract Task<CommonCalendar> CreateCalendar(CommonCalendar cc);
        public abstract Task<List<CommonEvent>> GetEvents(string calendarId);
        public abstract Task<CommonEvent> GetEvent(string calendarId, string eventId);
        public abstract Task<CommonEvent> CreateEvent(string calendarId, CommonEvent ce);
        public abstract Task<CommonEvent> UpdateEvent(string calendarId, CommonEvent ce);
        public abstract Task DeleteEvent(string calendarId, string eventId);

        public abstract Task<List<CommonContact>> GetContacts();
        public abstract Task<CommonContact> GetContact(string contactId);
        public abstract Task<CommonContact> CreateContact(CommonContact cc);
        public abstract Task<CommonContact> UpdateContact(CommonContact cc);
        public abstract Task DeleteContact(string contactId);

        /// <summary>
        /// Null when the folder does not exist.
        /// </summary>
        public abstract Task<CommonFolderInfo> GetFolderInfo(string path);
        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public abstract Task<CommonFileInfo> GetFileInfo(string path);
        public abstract Task<List<ItemInfo>> ListRoot();
        public abstract Task<List<ItemInfo>> ListFolder(string path);
        public abstract Task<string> CreateFolder(string path);
        public abstract Task<string> Upload(string localPath, string path);
        public abstract Task<long?> Download(string localPath, string path);
        /// <summary>
        /// False when the file could not be deleted, a missing file included.
        /// </summary>
        public abstract Task<bool> DeleteFile(string path);

        public abstract Task<string> SendMail(CommonMailMessage cmm);
    }
}
