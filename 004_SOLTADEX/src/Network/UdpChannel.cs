/*
 * Sends messages over UDP to one stored remote endpoint through the base class's PostMessage or
 * SendMessage. Before a send it asks the engine whether the channel is busy, and a Discard policy
 * then drops the message. ResolveEndPoint swaps a host name for its first DNS address and derives
 * the local binding.
 */
using System;
using System.Collections.Generic;
using System.Net;
using VOm0KmZM0S6yWKAyVmZ;
using e1qSZFUXtMk7IkOtcN8;
using kZ3DbUZAuvkMq9PHFak;
using YAkNZUWU99LuPcALpKi;
using jImvky0LGtnqTJS9LdI;
using SOLTADEX.Communication.Basic;

namespace Network
{
	
	internal class UdpChannel : OXExCOU7ed3YBQmSvFI.UdpChannelBase, YXPdrWWRb3vY4nfR6mg.IConnectable, iGNiF5UBatBEkC7QWHX.ISendable, NZR69Y55PibLsh8l8q5.IRemoteEndPoint, System.IDisposable, SqpVGqULCaDTVW4m9jB.IMessageSender
	{
		private AgileIPE _remoteEndPoint;

		
		

			public AgileIPE GetRemoteEndPoint()
		{
			return _remoteEndPoint;
		}

		
		

			public void SetRemoteEndPoint(AgileIPE endPoint)
		{
			_remoteEndPoint = endPoint;
		}

		
		

			/// <summary>
			/// Returns the engine's busy flag for the remote endpoint, or false when no engine is
			/// attached; TrySend reads true as busy.
			/// </summary>
			public bool TryConnect()
		{
			if (GetEngine() == null)
			{
				return false;
			}
			return GetEngine().IsChannelBusy(_remoteEndPoint.IPEndPoint);
		}

		
		

			protected override ResolvedEndPoint ResolveEndPoint()
		{
			if (!IdentifierProvider.IsIPAddress(_remoteEndPoint.IPAddress))
			{
				IPHostEntry iPHostEntry = Dns.GetHostEntry(_remoteEndPoint.IPAddress);
				if (iPHostEntry.AddressList.Length != 0)
				{
					_remoteEndPoint = new AgileIPE(iPHostEntry.AddressList[0].ToString(), _remoteEndPoint.Port);
				}
			}
			IPAddress iPAddress = IPAddress.Parse(_remoteEndPoint.IPAddress);
			// With no port and no local IP, only the remote's address family is given; a local IP
			// without a port binds to port 0; a port without an IP first adopts the first local
			// address of the remote's family.
			if (LocalPort <= 0 && GetLocalIP() == null)
			{
				return new ResolvedEndPoint(iPAddress.AddressFamily);
			}
			if (LocalPort <= 0)
			{
				return new ResolvedEndPoint(GetLocalIP(), 0);
			}
			if (GetLocalIP() == null)
			{
				List<string> list = IdentifierProvider.GetLocalIPs(iPAddress.AddressFamily);
				SetLocalIP(list[0]);
			}
			return new ResolvedEndPoint(GetLocalIP(), LocalPort);
		}

		
		

			public bool TrySend(Message message, bool post, ActionTypeOnChannelIsBusy action)
		{
			if (TryConnect() && action == ActionTypeOnChannelIsBusy.Discard)
			{
				return false;
			}
			if (post)
			{
				PostMessage(message, _remoteEndPoint.IPEndPoint);
			}
			else
			{
				SendMessage(message, _remoteEndPoint.IPEndPoint);
			}
			return true;
		}

		
		

			public int GetPendingCount()
		{
			return 0;
		}
	}
}
