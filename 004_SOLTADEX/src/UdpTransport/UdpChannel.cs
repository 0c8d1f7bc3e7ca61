/*
 * Sends and receives UDP datagrams over up to two UdpClient sockets, one for IPv4 and one for
 * IPv6, and hides the split behind a single channel. Outgoing data is sent on the socket that
 * matches the target's address family. Initialize starts one receive loop per socket, and
 * ReceiveCallback keeps each loop going and passes every datagram to the dataReceived handlers.
 * Socket option and IOControl calls are applied to both sockets, and their failures are only
 * logged when securityLogEnabled is set. Dispose closes the sockets, and the receive loops then
 * stop through the ObjectDisposedException branch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ESBasic;
using ESBasic.Loggers;
using Localization;

namespace UdpTransport
{
  internal class UdpChannel : Transport5.UdpSocket
  {
    /// <summary>
    /// A null socket for a family means that family is unsupported, so Send and BeginSend throw
    /// NotSupportedException for it and the getters fall back to the other socket.
    /// </summary>
    private UdpClient udpClientV4;
    private UdpClient udpClientV6;
    /// <summary>
    /// Multicast delegate that ReceiveCallback invokes on the async I/O thread with the sender's
    /// endpoint and the datagram bytes.
    /// </summary>
    private CbGeneric<IPEndPoint, byte[]> dataReceived;
    private CbGeneric<Exception> receiveError;
    protected IAgileLogger logger;
    /// <summary>
    /// Controls only logging in the option and IOControl catch blocks; when false, those failures
    /// are swallowed with no trace.
    /// </summary>
    private bool securityLogEnabled;
    /// <summary>
    /// Guarded by syncLock so that Initialize starts each socket's receive loop at most once.
    /// </summary>
    private bool initialized;
    private object syncLock;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public UdpChannel()
    {
      this.syncLock = new object();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddDataReceived(CbGeneric<IPEndPoint, byte[]> handler)
    {
      // Delegate.Combine treats a null field as empty, and adding the same handler twice makes it
      // run twice per datagram.
      this.dataReceived = (CbGeneric<IPEndPoint, byte[]>) Delegate.Combine(this.dataReceived, handler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveDataReceived(CbGeneric<IPEndPoint, byte[]> handler)
    {
      this.dataReceived = (CbGeneric<IPEndPoint, byte[]>) Delegate.Remove(this.dataReceived, handler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddError(CbGeneric<Exception> handler)
    {
      this.receiveError = (CbGeneric<Exception>) Delegate.Combine(this.receiveError, handler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveError(CbGeneric<Exception> handler)
    {
      this.receiveError = (CbGeneric<Exception>) Delegate.Remove(this.receiveError, handler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetDontFragment()
    {
      // Only the IPv4 socket is consulted, so this returns false whenever it is absent, even if an
      // IPv6 socket exists.
      if (this.udpClientV4 != null)
        return this.udpClientV4.DontFragment;
      return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDontFragment(bool value)
    {
      // Has no effect on the IPv6 socket.
      if (this.udpClientV4 != null)
        this.udpClientV4.DontFragment = value;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetLocalPort()
    {
      // The IPv4 port wins when both sockets exist, and 0 is returned when neither socket is
      // present.
      if (this.udpClientV4 != null && this.udpClientV4.Client != null)
        return ((IPEndPoint) this.udpClientV4.Client.LocalEndPoint).Port;
      if (this.udpClientV6 != null && this.udpClientV6.Client != null)
        return ((IPEndPoint) this.udpClientV6.Client.LocalEndPoint).Port;
      return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IPAddress GetLocalAddress()
    {
      if (this.udpClientV4 != null)
        return ((IPEndPoint) this.udpClientV4.Client.LocalEndPoint).Address;
      if (this.udpClientV6 != null)
        return ((IPEndPoint) this.udpClientV6.Client.LocalEndPoint).Address;
      return (IPAddress) null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IAgileLogger GetLogger()
    {
      return this.logger;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLogger(IAgileLogger value)
    {
      // A null value is ignored and the previous logger stays in place.
      if (value != null)
        this.logger = value;
    }

    public bool SecurityLogEnabled
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get
      {
        return securityLogEnabled;
      }
      [MethodImpl(MethodImplOptions.NoInlining)] set
      {
        securityLogEnabled = value;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSocketOption(
      SocketOptionLevel optionLevel,
      SocketOptionName optionName,
      bool optionValue)
    {
      // Both sockets share one try block, so if the IPv4 call throws, the IPv6 socket never gets
      // the option.
      try
      {
        if (this.udpClientV4 != null)
          this.udpClientV4.Client.SetSocketOption(optionLevel, optionName, optionValue);
        if (this.udpClientV6 != null)
          this.udpClientV6.Client.SetSocketOption(optionLevel, optionName, optionValue);
      }
      catch (Exception ex)
      {
        // When logging is off, the exception is swallowed and the caller gets no sign of the
        // failure.
        if (this.securityLogEnabled)
          this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(41086), ErrorLevel.Standard);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSocketOptionBytes(
      SocketOptionLevel optionLevel,
      SocketOptionName optionName,
      byte[] optionValue)
    {
      try
      {
        if (this.udpClientV4 != null)
          this.udpClientV4.Client.SetSocketOption(optionLevel, optionName, optionValue);
        if (this.udpClientV6 != null)
          this.udpClientV6.Client.SetSocketOption(optionLevel, optionName, optionValue);
      }
      catch (Exception ex)
      {
        if (this.securityLogEnabled)
          this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(41086), ErrorLevel.Standard);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSocketOptionInt(
      SocketOptionLevel optionLevel,
      SocketOptionName optionName,
      int optionValue)
    {
      try
      {
        if (this.udpClientV4 != null)
          this.udpClientV4.Client.SetSocketOption(optionLevel, optionName, optionValue);
        if (this.udpClientV6 != null)
          this.udpClientV6.Client.SetSocketOption(optionLevel, optionName, optionValue);
      }
      catch (Exception ex)
      {
        if (this.securityLogEnabled)
          this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(41086), ErrorLevel.Standard);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSocketOptionObject(
      SocketOptionLevel optionLevel,
      SocketOptionName optionName,
      object optionValue)
    {
      try
      {
        if (this.udpClientV4 != null)
          this.udpClientV4.Client.SetSocketOption(optionLevel, optionName, optionValue);
        if (this.udpClientV6 != null)
          this.udpClientV6.Client.SetSocketOption(optionLevel, optionName, optionValue);
      }
      catch (Exception ex)
      {
        if (this.securityLogEnabled)
          this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(41086), ErrorLevel.Standard);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int IOControl(IOControlCode ioControlCode, byte[] optionInValue, byte[] optionOutValue)
    {
      // When both sockets exist, the IPv6 result overwrites the IPv4 result. The method returns 0
      // when there is no socket or when the call throws.
      int result = 0;
      try
      {
        if (this.udpClientV4 != null)
          result = this.udpClientV4.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
        if (this.udpClientV6 != null)
          result = this.udpClientV6.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
      }
      catch (Exception ex)
      {
        if (this.securityLogEnabled)
          this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(41148), ErrorLevel.Standard);
      }
      return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int IOControlRaw(int ioControlCode, byte[] optionInValue, byte[] optionOutValue)
    {
      int result = 0;
      try
      {
        if (this.udpClientV4 != null)
          result = this.udpClientV4.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
        if (this.udpClientV6 != null)
          result = this.udpClientV6.Client.IOControl(ioControlCode, optionInValue, optionOutValue);
      }
      catch (Exception ex)
      {
        if (this.securityLogEnabled)
          this.logger.Log(ex, ResourceCipher.ReadEmbeddedString(41148), ErrorLevel.Standard);
      }
      return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
      lock (this.syncLock)
      {
        // A repeated call returns here, which stops a second BeginReceive chain from being started
        // on the same socket.
        if (this.initialized)
          return;
        // The options are set before any receive is posted, so they apply from the first datagram
        // on.
        this.SetSocketOption(SocketOptionLevel.Udp, SocketOptionName.Debug, true);
        this.SetDontFragment(false);
        // The client itself is passed as the async state so that ReceiveCallback knows which
        // socket finished and which one to re-arm.
        if (this.udpClientV4 != null)
          this.udpClientV4.BeginReceive(new AsyncCallback(this.ReceiveCallback), (object) this.udpClientV4);
        if (this.udpClientV6 != null)
          this.udpClientV6.BeginReceive(new AsyncCallback(this.ReceiveCallback), (object) this.udpClientV6);
        this.initialized = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReceiveCallback(IAsyncResult res)
    {
      UdpClient asyncState = (UdpClient) res.AsyncState;
      byte[] data = (byte[]) null;
      IPEndPoint remoteEP = (IPEndPoint) null;
      try
      {
        // EndReceive fills remoteEP with the sender's endpoint, and this is the value passed to
        // the handlers.
        data = asyncState.EndReceive(res, ref remoteEP);
        // The socket is re-armed before the handlers run, so the next datagram can be read while
        // dataReceived is still working on this one.
        asyncState.BeginReceive(new AsyncCallback(this.ReceiveCallback), (object) asyncState);
      }
      catch (Exception ex)
      {
        // This exception comes from a socket already closed by Dispose. Returning here ends that
        // socket's loop quietly without trying to re-arm it.
        if (ex is ObjectDisposedException)
          return;
        // For any other failure the error is reported, and if the read itself failed a new receive
        // is started so the socket keeps taking datagrams.
        if (this.receiveError != null)
          this.receiveError(ex);
        // A non-null data value means EndReceive succeeded and only the re-arm failed; that
        // datagram is still delivered below, but this socket's loop is not restarted.
        if (data == null)
        {
          try
          {
            asyncState.BeginReceive(new AsyncCallback(this.ReceiveCallback), (object) asyncState);
          }
          catch (Exception restartEx)
          {
            if (!(restartEx is ObjectDisposedException) && this.receiveError != null)
              this.receiveError(restartEx);
          }
        }
      }
      // The handlers are called outside the try block, so an exception thrown by a handler is not
      // reported through receiveError.
      if (data == null)
        return;
      if (this.dataReceived != null)
        this.dataReceived(remoteEP, data);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Send(byte[] data, IPEndPoint remoteEP)
    {
      // Any family other than InterNetwork, including InterNetworkV6, takes the IPv6 branch.
      if (remoteEP.AddressFamily == AddressFamily.InterNetwork)
      {
        if (this.udpClientV4 == null)
          throw new NotSupportedException(ResourceCipher.ReadEmbeddedString(41198));
        // A blocking send of the whole array as one datagram, sent to remoteEP.
        this.udpClientV4.Send(data, data.Length, remoteEP);
        return;
      }
      if (this.udpClientV6 == null)
        throw new NotSupportedException(ResourceCipher.ReadEmbeddedString(41350));
      this.udpClientV6.Send(data, data.Length, remoteEP);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginSend(byte[] data, IPEndPoint remoteEP)
    {
      if (remoteEP.AddressFamily == AddressFamily.InterNetwork)
      {
        if (this.udpClientV4 == null)
          throw new NotSupportedException(ResourceCipher.ReadEmbeddedString(41198));
        // No callback or state is passed, so this method does not track completion.
        this.udpClientV4.BeginSend(data, data.Length, remoteEP, (AsyncCallback) null, (object) null);
        return;
      }
      if (this.udpClientV6 == null)
        throw new NotSupportedException(ResourceCipher.ReadEmbeddedString(41350));
      this.udpClientV6.BeginSend(data, data.Length, remoteEP, (AsyncCallback) null, (object) null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
      // The initialized flag is not reset here. Any receive still pending ends in
      // ReceiveCallback's ObjectDisposedException branch.
      if (this.udpClientV4 != null)
        this.udpClientV4.Close();
      if (this.udpClientV6 != null)
        this.udpClientV6.Close();
    }
  }
}
