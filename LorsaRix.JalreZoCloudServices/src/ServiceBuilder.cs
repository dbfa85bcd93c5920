/*
 * Chooses the CloudServices implementation from clientInfo.Provider, building it with the
 * requested service types, all by default. Google and Microsoft each get their own class.
 */
using System;

namespace LorsaRix.JalreZoCloudServices
{
    public static class ServiceBuilder
    {
        public static CloudServices CreateInstance(ClientInfo<CloudType> clientInfo, ServiceTypes serviceTypes = ServiceTypes.All)
        {
            CloudServices ret;
            switch (clientInfo.Provider)
            {
                case CloudType.Google:
                    ret = new GoogleServices(clientInfo, serviceTypes);
                    break;
                case CloudType.Microsoft:
                    ret = new MicrosoftServices(clientInfo, serviceTypes);
                    break;
                // Reached only by CloudType values outside the two named members.
                default:
                    throw new NotImplementedException(String.Format("{0} not implemented", clientInfo.Provider));
            }
            return ret;
        }
    }
}
