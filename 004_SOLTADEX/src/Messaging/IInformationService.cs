using ESBasic;
using SOLTADEX.Communication.Basic;

namespace Messaging
{
	/// <summary>
	/// The engine's customise controller as the application sees it: sending customised information and
	/// blobs to users, and the envelope of information whose receiver was offline.
	/// </summary>
	internal interface IInformationService
	{
		void Send(string userID, int informationType, byte[] info);

		bool Send(string userID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action);

		bool SendInformation(string userID, int informationType, byte[] info, string tag, string sourceID, int maxPending, bool discardable);

		byte[] RequestWithResponse(string userID, int informationType, byte[] info);

		void SendBlob(string userID, int informationType, byte[] blob, int fragmentSize);

		void AddRelayHandler(CbGeneric<Envelope> handler);
	}
}
