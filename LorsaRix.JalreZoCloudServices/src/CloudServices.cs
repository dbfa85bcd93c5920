using LorsaRix.JalreZoCloudServices;

namespace LorsaRix.JalreZoCloudServices
{
	/// <summary>
	/// Kept for backwards compatibility
	/// </summary>
	public class ClientInfo : ClientInfo<CloudType>
	{
		public ClientInfo() : base()
		{
		}
	}

	/// <summary>
	/// Kept for backwards compatibility
	/// </summary>
	public abstract class CloudServices : CloudServices<CloudType>
	{
		/// <summary>
		/// Accepts any ClientInfo&lt;CloudType&gt;, including instances not created through the
		/// non-generic class.
		/// </summary>
		protected CloudServices(ClientInfo<CloudType> clientInfo, ServiceTypes serviceTypes) : base(clientInfo, serviceTypes)
		{
		}

		/// <summary>
		/// Both overloads forward to the same base constructor; this one binds for arguments typed
		/// as the non-generic ClientInfo.
		/// </summary>
		protected CloudServices(ClientInfo clientInfo, ServiceTypes serviceTypes) : base(clientInfo, serviceTypes)
		{
		}
	}
}
