/*
 * Wraps up to two UdpClient sockets, one IPv4 and one IPv6, behind a single channel, so callers
 * send and receive without caring which address family is in use. Sends are routed by the
 * destination's address family, and datagrams arriving on either socket go to the same
 * subscribers. Data and error handlers live in delegate fields that are updated lock-free with
 * compare-and-swap. Once the clients exist, Initialize starts one receive loop per socket, and
 * OnReceive posts the next receive each time one completes. Socket option and IO control calls go
 * to whichever sockets exist; their exceptions are swallowed and logged only when security logging
 * is on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESBasic;
using ESBasic.Loggers;
using Resources;

namespace App.UdpTransport
{
	internal class ResolvedEndPoint : UdpChannelBase
	{
		/// <summary>
		/// IPv4 socket, or null when IPv4 is not offered, in which case Send throws for IPv4
		/// destinations; it is also the only socket the DontFragment accessors touch.
		/// </summary>
		private UdpClient ipv4Client;

		/// <summary>
		/// IPv6 socket, or null when IPv6 is not offered; Send routes every non-IPv4 destination
		/// here.
		/// </summary>
		private UdpClient ipv6Client;

		/// <summary>
		/// Multicast delegate called with the sender endpoint and payload for each datagram
		/// received on either socket.
		/// </summary>
		private CbGeneric<IPEndPoint, byte[]> dataReceived;
		
		/// <summary>
		/// Called with receive failures other than ObjectDisposedException.
		/// </summary>
		private CbGeneric<Exception> errorOccurred;

		protected IAgileLogger logger;

		/// <summary>
		/// Decides whether the catch blocks of the option and IOControl methods write to the
		/// logger.
		/// </summary>
		private bool securityLogEnabled;

		/// <summary>
		/// Read and set under syncRoot, so repeated Initialize calls start the receive loops only
		/// once.
		/// </summary>
		private bool initialized;

		private object syncRoot;

		/// <summary>
		/// Reads the current delegate, builds a combined one and installs it with CompareExchange
		/// only if the field still holds what was read; if another thread swapped it in between,
		/// the loop retries with the newer value, so no concurrent subscription is lost.
		/// </summary>
		public void AddDataReceivedHandler(CbGeneric<IPEndPoint, byte[]> handler)
		{
			CbGeneric<IPEndPoint, byte[]> cbGeneric = dataReceived;
			CbGeneric<IPEndPoint, byte[]> comparand;
			do
			{
				comparand = cbGeneric;
				CbGeneric<IPEndPoint, byte[]> value2 = (CbGeneric<IPEndPoint, byte[]>)Delegate.Combine(comparand, handler);
				cbGeneric = Interlocked.CompareExchange(ref dataReceived, value2, comparand);
			}
			while ((object)cbGeneric != comparand);
		}

		/// <summary>
		/// Same compare-and-swap loop using Delegate.Remove; removing a handler that is not
		/// subscribed leaves the list as it was, and removing the last one leaves null.
		/// </summary>
		public void RemoveDataReceivedHandler(CbGeneric<IPEndPoint, byte[]> handler)
		{
			CbGeneric<IPEndPoint, byte[]> cbGeneric = dataReceived;
			CbGeneric<IPEndPoint, byte[]> comparand;
			do
			{
				comparand = cbGeneric;
				CbGeneric<IPEndPoint, byte[]> value2 = (CbGeneric<IPEndPoint, byte[]>)Delegate.Remove(comparand, handler);
				cbGeneric = Interlocked.CompareExchange(ref dataReceived, value2, comparand);
			}
			while ((object)cbGeneric != comparand);
		}
		
		/// <summary>
		/// Same retry loop as AddDataReceivedHandler, applied to the error delegate.
		/// </summary>
		public void AddErrorHandler(CbGeneric<Exception> handler)
		{
			CbGeneric<Exception> cbGeneric = errorOccurred;
			CbGeneric<Exception> comparand;
			do
			{
				comparand = cbGeneric;
				var value2 = (CbGeneric<Exception>)Delegate.Combine(comparand, handler);
				cbGeneric = Interlocked.CompareExchange(ref errorOccurred, value2, comparand);
			}
			while ((object)cbGeneric != comparand);
		}

		/// <summary>
		/// Same retry loop as RemoveDataReceivedHandler, applied to the error delegate.
		/// </summary>
		public void RemoveErrorHandler(CbGeneric<Exception> handler)
		{
			CbGeneric<Exception> cbGeneric = errorOccurred;
			CbGeneric<Exception> comparand;
			do
			{
				comparand = cbGeneric;
				var value2 = (CbGeneric<Exception>)Delegate.Remove(comparand, handler);
				cbGeneric = Interlocked.CompareExchange(ref errorOccurred, value2, comparand);
			}
			while ((object)cbGeneric != comparand);
		}
		
		/// <summary>
		/// Returns false when there is no IPv4 socket; the IPv6 socket is never consulted.
		/// </summary>
		public bool GetDontFragment()
		{
			bool result = false;
			if (ipv4Client != null)
			{
				result = ipv4Client.DontFragment;
			}
			return result;
		}

		public void SetDontFragment(bool value)
		{
			if (ipv4Client != null)
			{
				ipv4Client.DontFragment = value;
			}
		}

		/// <summary>
		/// Prefers the IPv4 port, so with IPv4 bound to 5000 and IPv6 to 5001 it returns 5000;
		/// returns 0 when neither socket is open.
		/// </summary>
		public int GetLocalPort()
		{
			if (ipv4Client != null && ipv4Client.Client != null)
			{
				return ((IPEndPoint)ipv4Client.Client.LocalEndPoint).Port;
			}
			if (ipv6Client != null && ipv6Client.Client != null)
			{
				return ((IPEndPoint)ipv6Client.Client.LocalEndPoint).Port;
			}
			return 0;
		}

		public IPAddress GetLocalAddress()
		{
			if (ipv4Client != null)
			{
				return ((IPEndPoint)ipv4Client.Client.LocalEndPoint).Address;
			}
			if (ipv6Client != null)
			{
				return ((IPEndPoint)ipv6Client.Client.LocalEndPoint).Address;
			}
			return null;
		}

		public IAgileLogger GetLogger()
		{
			return logger;
		}

		/// <summary>
		/// Null is ignored, so an existing logger is never cleared.
		/// </summary>
		public void SetLogger(IAgileLogger value)
		{
			if (value != null)
			{
				logger = value;
			}
		}

		public bool SecurityLogEnabled
		{
			get
			{
				return securityLogEnabled;
			}
			set
			{
				securityLogEnabled = value;
			}
		}

		/// <summary>
		/// Both sockets share one try block, so if the IPv4 call throws, the IPv6 call is not
		/// attempted.
		/// </summary>
		public void SetSocketOptionBool(SocketOptionLevel level, SocketOptionName name, bool optionValue)
		{
			try
			{
				if (ipv4Client != null)
				{
					ipv4Client.Client.SetSocketOption(level, name, optionValue);
				}
				if (ipv6Client != null)
				{
					ipv6Client.Client.SetSocketOption(level, name, optionValue);
				}
			}
			catch (Exception exc)
			{
				if (securityLogEnabled)
				{
					logger.Log(exc, ResourceStringDecoder.DecodeResourceString(41106), ErrorLevel.High);
				}
			}
		}
		
		public void SetSocketOptionBytes(SocketOptionLevel level, SocketOptionName name, byte[] optionValue)
		{
			try
			{
				if (ipv4Client != null)
				{
					ipv4Client.Client.SetSocketOption(level, name, optionValue);
				}
				if (ipv6Client != null)
				{
					ipv6Client.Client.SetSocketOption(level, name, optionValue);
				}
			}
			catch (Exception exc)
			{
				if (securityLogEnabled)
				{
					logger.Log(exc, ResourceStringDecoder.DecodeResourceString(41106), ErrorLevel.High);
				}
			}
		}
		
		public void SetSocketOptionInt(SocketOptionLevel level, SocketOptionName name, int optionValue)
		{
			try
			{
				if (ipv4Client != null)
				{
					ipv4Client.Client.SetSocketOption(level, name, optionValue);
				}
				if (ipv6Client != null)
				{
					ipv6Client.Client.SetSocketOption(level, name, optionValue);
				}
			}
			catch (Exception exc)
			{
				if (securityLogEnabled)
				{
					logger.Log(exc, ResourceStringDecoder.DecodeResourceString(41106), ErrorLevel.High);
				}
			}
		}
		
		public void SetSocketOptionObject(SocketOptionLevel level, SocketOptionName name, object optionValue)
		{
			try
			{
				if (ipv4Client != null)
				{
					ipv4Client.Client.SetSocketOption(level, name, optionValue);
				}
				if (ipv6Client != null)
				{
					ipv6Client.Client.SetSocketOption(level, name, optionValue);
				}
			}
			catch (Exception exc)
			{
				if (securityLogEnabled)
				{
					logger.Log(exc, ResourceStringDecoder.DecodeResourceString(41106), ErrorLevel.High);
				}
			}
		}
		
		/// <summary>
		/// When both sockets exist, each is called and the IPv6 result is returned; the result is 0
		/// when there is no socket or when the first call throws.
		/// </summary>
		public int IOControl(IOControlCode ioControlCode, byte[] optionInValue, byte[] optionOutValue)
		{
			var num = 0;
			try
			{
				if (ipv4Client != null)
				{
					num = ipv4Client.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
				}
				if (ipv6Client != null)
				{
					num = ipv6Client.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
				}
			}
			catch (Exception exc)
			{
				if (securityLogEnabled)
				{
					logger.Log(exc, ResourceStringDecoder.DecodeResourceString(41168), ErrorLevel.High);
				}
			}
			return num;
		}

		/// <summary>
		/// Same as IOControl, but takes the control code as a raw int.
		/// </summary>
		public int IOControlWithInt(int ioControlCode, byte[] optionInValue, byte[] optionOutValue)
		{
			int result = 0;
			try
			{
				if (ipv4Client != null)
				{
					result = ipv4Client.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
				}
				if (ipv6Client != null)
				{
					result = ipv6Client.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
				}
			}
			catch (Exception exc)
			{
				if (securityLogEnabled)
				{
					logger.Log(exc, ResourceStringDecoder.DecodeResourceString(41168), ErrorLevel.High);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Options are set before the first receives are posted, and each socket passes itself as
		/// the async state so OnReceive knows which socket completed.
		/// </summary>
		public void Initialize()
		{
			lock (syncRoot)
			{
				if (initialized)
				{
					return;
				}
				SetSocketOptionBool(SocketOptionLevel.Udp, SocketOptionName.Debug, true);
				SetDontFragment(false);
				if (ipv4Client != null)
				{
					ipv4Client.BeginReceive(OnReceive, ipv4Client);
				}
				if (ipv6Client != null)
				{
					ipv6Client.BeginReceive(OnReceive, ipv6Client);
				}
				initialized = true;
			}
		}
		
		/// <summary>
		/// Runs on an I/O completion thread and reposts the receive straight after EndReceive, so
		/// the next datagram can arrive while handlers run; handlers for the two sockets may
		/// therefore run at the same time. ObjectDisposedException means the socket was closed, and
		/// the loop ends quietly.
		/// </summary>
		private void OnReceive(IAsyncResult asyncResult)
		{
			UdpClient udpClient = (UdpClient)asyncResult.AsyncState;
			byte[] array = null;
			IPEndPoint remoteEP = null;
			try
			{
				array = udpClient.EndReceive(asyncResult, ref remoteEP);
				udpClient.BeginReceive(OnReceive, udpClient);
			}
			catch (Exception ex)
			{
				if (ex is ObjectDisposedException)
				{
					return;
				}
				// The receive is posted again so one failed datagram does not stop the socket.
				try
				{
					udpClient.BeginReceive(OnReceive, udpClient);
				}
				catch (Exception)
				{
				}
				// A local copy keeps a concurrent RemoveErrorHandler from nulling the field
				// between the check and the call.
				CbGeneric<Exception> errorHandler = errorOccurred;
				if (errorHandler != null)
				{
					errorHandler(ex);
				}
			}
			// If EndReceive threw, array is still null and only the error handlers were called
			// after the receive was posted again.
			if (array != null)
			{
				// Copied to a local for the same reason as the error delegate: a concurrent remove
				// cannot null it mid-call.
				CbGeneric<IPEndPoint, byte[]> cbGeneric = dataReceived;
				if (cbGeneric != null)
				{
					cbGeneric(remoteEP, array);
				}
			}
		}

		/// <summary>
		/// An InterNetwork destination goes to the IPv4 socket and any other family to the IPv6
		/// socket; a NotSupportedException is thrown when the matching socket is missing, and the
		/// whole array is sent.
		/// </summary>
		public void Send(byte[] data, IPEndPoint remoteEp)
		{
			if (remoteEp.AddressFamily == AddressFamily.InterNetwork)
			{
				if (ipv4Client == null)
				{
					throw new NotSupportedException(ResourceStringDecoder.DecodeResourceString(41218));
				}
				ipv4Client.Send(data, data.Length, remoteEp);
				return;
			}
			if (ipv6Client == null)
			{
				throw new NotSupportedException(ResourceStringDecoder.DecodeResourceString(41370));
			}
			ipv6Client.Send(data, data.Length, remoteEp);
		}
		
		/// <summary>
		/// Routes like Send, but passes no completion callback, so errors from the send itself are
		/// not reported here.
		/// </summary>
		public void BeginSendTo(byte[] data, IPEndPoint remoteEp)
		{
			if (remoteEp.AddressFamily == AddressFamily.InterNetwork)
			{
				if (ipv4Client == null)
				{
					throw new NotSupportedException(ResourceStringDecoder.DecodeResourceString(41218));
				}
				ipv4Client.BeginSend(data, data.Length, remoteEp, null, null);
				return;
			}
			if (ipv6Client == null)
			{
				throw new NotSupportedException(ResourceStringDecoder.DecodeResourceString(41370));
			}
			ipv6Client.BeginSend(data, data.Length, remoteEp, null, null);
		}
		
		/// <summary>
		/// Closes both sockets; a pending receive that then fails with ObjectDisposedException
		/// makes OnReceive stop without calling the error handlers.
		/// </summary>
		public void Dispose()
		{
			if (ipv4Client != null)
			{
				ipv4Client.Close();
			}
			if (ipv6Client != null)
			{
				ipv6Client.Close();
			}
		}
	}
}
