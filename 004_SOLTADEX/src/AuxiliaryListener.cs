using System.Net;
using System.Net.Sockets;

/// <summary>
/// The listener ChatClient opens on the port after its own. The tree shows only that it is opened
/// on that port and closed with the engine, not what it serves: it holds the port from Initialize to
/// Dispose.
/// </summary>
internal class AuxiliaryListener : IAuxiliaryListener
{
	private TcpListener listener;

	public void Initialize(int port)
	{
		this.listener = new TcpListener(IPAddress.Any, port);
		this.listener.Start();
	}

	public void Dispose()
	{
		if (this.listener != null)
		{
			this.listener.Stop();
		}
	}
}
