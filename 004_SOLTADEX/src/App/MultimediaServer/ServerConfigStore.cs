using SOLTADEX;

namespace App.MultimediaServer
{
	/// <summary>
	/// The settings the multimedia server was started with: the configuration each client is answered
	/// when it asks for it.
	/// </summary>
	internal class ServerConfigStore
	{
		public ServerConfigStore(SOLTADEXConfiguration configuration)
		{
			this.Configuration = configuration;
		}

		public SOLTADEXConfiguration Configuration { get; private set; }
	}
}
