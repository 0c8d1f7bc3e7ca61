/*
 * Keeps one direct client connection per user ID, opening it on request and dropping it when it is
 * closed or found disconnected. ConnectTo picks an endpoint from the peer's address info, and
 * CreateConnection builds a connection with settings copied from the server connection, stores it
 * in a shared dictionary and raises P2PChannelOpened. When any connection is interrupted, a sweep
 * removes every entry that is no longer connected and raises P2PChannelClosed for each one.
 * Initialize must run first, because CreateConnection reads serverConnection and the interruption
 * handler writes to logger.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace P2PConnections
{
	internal class P2PConnectionManager
	{
		private string localPublicIP;

		private blmWqxZIPLdbK7lbOWC.ClientConnection serverConnection;

		/// <summary>
		/// Keyed by user ID. It holds only connections whose setup finished without an exception.
		/// </summary>
		private ESBasic.ObjectManagement.Managers.SafeDictionary<string, blmWqxZIPLdbK7lbOWC.ClientConnection> connectionDictionary = new ESBasic.ObjectManagement.Managers.SafeDictionary<string, blmWqxZIPLdbK7lbOWC.ClientConnection>();

		private ESBasic.Loggers.IAgileLogger logger;

		public event ESBasic.CbGeneric<string, IPEndPoint, bool> P2PChannelOpened;

		public event ESBasic.CbGeneric<string> P2PChannelClosed;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize(string publicIP, blmWqxZIPLdbK7lbOWC.ClientConnection connection, ESBasic.Loggers.IAgileLogger agileLogger)
		{
			localPublicIP = publicIP;
			serverConnection = connection;
			logger = agileLogger;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close()
		{
			CloseAll();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ConnectTo(SOLTADEX.Communication.Plus.Application.P2PSession.UserAddressInfo addressInfo)
		{
			// A user that already has an entry is left alone, so repeated calls never open a
			// second connection.
			if (connectionDictionary.Contains(addressInfo.UserID))
			{
				return;
			}
			// When the peer reports the same public IP as this side, only its private IP and TCP
			// port are tried.
			if (addressInfo.P2PAddress.PublicIP == localPublicIP)
			{
				CreateConnection(addressInfo.UserID, new SOLTADEX.Communication.Basic.AgileIPE(addressInfo.P2PAddress.PrivateIP, addressInfo.P2PAddress.PrivateTcpPort), true);
				return;
			}
			CreateConnection(addressInfo.UserID, new SOLTADEX.Communication.Basic.AgileIPE(addressInfo.P2PAddress.PublicIP, addressInfo.P2PAddress.PublicTcpPort), false);
			// CreateConnection swallows failures, so a missing entry is how a failed public
			// attempt shows up here. For example, if the public attempt throws, no entry exists
			// and the private endpoint is tried with isPrivateAddress set to true.
			if (!connectionDictionary.Contains(addressInfo.UserID))
			{
				CreateConnection(addressInfo.UserID, new SOLTADEX.Communication.Basic.AgileIPE(addressInfo.P2PAddress.PrivateIP, addressInfo.P2PAddress.PrivateTcpPort), true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateConnection(string userID, SOLTADEX.Communication.Basic.AgileIPE address, bool isPrivateAddress)
		{
			blmWqxZIPLdbK7lbOWC.ClientConnection connection = App.Channels.ChannelFactory.CreateConnectionState(serverConnection.vwxGoiu2iLF());
			try
			{
				connection.QhUGVtcjgwu(serverConnection.mTxGVkV8Xep());
				connection.vKKGowvhO9m(serverConnection.nrkGVA5F1K3());
				connection.Y87GVDM3ve5(serverConnection.urqGVpHVq2O());
				connection.yOSGV2H1Zwp(serverConnection.siKGVJ1rXFA());
				connection.fXNG9t6Dep8(serverConnection.z72G9yhHYiT());
				connection.kr9G9AjweWZ(serverConnection.oU9G9aS8OY5());
				connection.s5vGO2U6FFw(serverConnection.LMJGOJF6Ktb());
				connection.SBnGV3ji7ww(null);
				connection.kHWGVXMPqHg(0);
				connection.PWsGVr53qx1(address);
				// A dropped link is not retried here; OnConnectionInterrupted removes it instead.
				connection.AutoReconnect = false;
				connection.Initialize();
				connection.ConnectionInterrupted += OnConnectionInterrupted;
				// The entry is added only after Initialize succeeds, so its presence tells
				// ConnectTo that the attempt worked.
				connectionDictionary.Add(userID, connection);
				P2PChannelOpened?.Invoke(userID, connection.H4LGVNlgyZe().IPEndPoint, isPrivateAddress);
			}
			catch (Exception)
			{
				// The entry is removed only if it is this connection, which covers a throwing
				// P2PChannelOpened handler without touching any other entry.
				if (connectionDictionary.Get(userID) == connection)
				{
					connectionDictionary.Remove(userID);
				}
				connection.Dispose();
			}
		}

		/// <summary>
		/// The handler receives no arguments, so it rechecks every entry rather than only the one
		/// that fired. Null entries are skipped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnConnectionInterrupted()
		{
			try
			{
				List<string> list = new List<string>();
				foreach (string userID in connectionDictionary.GetKeyList())
				{
					blmWqxZIPLdbK7lbOWC.ClientConnection connection = connectionDictionary.Get(userID);
					bool interrupted = connection != null && !connection.Connected;
					if (!interrupted)
					{
						continue;
					}
					list.Add(userID);
				}
				// All removals finish before any event is raised, so handlers already see the
				// updated dictionary.
				foreach (string userID in list)
				{
					connectionDictionary.Remove(userID);
				}
				foreach (string userID in list)
				{
					P2PChannelClosed?.Invoke(userID);
				}
			}
			catch (Exception value)
			{
				// Failures are logged rather than rethrown into whoever raised
				// ConnectionInterrupted.
				logger.Log(value, Resources.ResourceStringDecoder.DecodeResourceString(29534), ESBasic.Loggers.ErrorLevel.High);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseConnection(string userID)
		{
			blmWqxZIPLdbK7lbOWC.ClientConnection connection = connectionDictionary.Get(userID);
			if (connection == null)
			{
				return;
			}
			connection.Dispose();
			connectionDictionary.Remove(userID);
			// The event fires only for a user that had an entry.
			P2PChannelClosed?.Invoke(userID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseAll()
		{
			// Unlike CloseConnection, this raises no P2PChannelClosed events.
			foreach (blmWqxZIPLdbK7lbOWC.ClientConnection connection in connectionDictionary.GetAll())
			{
				connection.Dispose();
			}
			connectionDictionary.Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Refresh()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Contains(string userID)
		{
			return connectionDictionary.Contains(userID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Send(string userID, SOLTADEX.Communication.Basic.Message message, bool flag, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy action)
		{
			blmWqxZIPLdbK7lbOWC.ClientConnection connection = connectionDictionary.Get(userID);
			if (connection == null)
			{
				return;
			}
			connection.YvnGV8FRnyR(message, flag, action);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool? GetChannelState(string userID)
		{
			blmWqxZIPLdbK7lbOWC.ClientConnection connection = connectionDictionary.Get(userID);
			if (connection == null)
			{
				return null;
			}
			return connection.pa8GoSyaRsh();
		}
	}
}
