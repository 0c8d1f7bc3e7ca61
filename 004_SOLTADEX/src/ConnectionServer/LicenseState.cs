/*
 * Accepts TCP connections on a primary listener, and on a secondary one when it is set, and lets
 * them in only while the licence allows. The constructor builds the primary listener and starts
 * the licence monitor's worker unless checks are skipped. RefreshListeners runs the checks for the
 * current licence mode, starts the listeners and then starts the base cycle engine. The engine
 * calls DoDetect in a loop. Each pass stops or restarts the listeners as the licence and
 * connection count allow, accepts at most one socket and hands its stream to
 * TcpConnectionEstablished on another thread. channelState records the step reached so
 * GetStatusSnapshot can report it, and Dispose stops the engine, the listeners and the monitor.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESBasic.Security;
using ESBasic.Threading.Engines;
using LicenseCheck;
using MachineCode;
using Resources;
using ChannelState = StateModels.ChannelState;
using DongleAccess = DongleLicensing.DongleAccess;

#pragma warning disable 01591

namespace ConnectionServer
{
	/// <summary>
	/// Tcp监听线程
	/// </summary>
	internal sealed class LicenseState : BaseCycleEngine, IDisposable
	{
		/// <summary>
		/// 进程级互斥量
		/// </summary>
		private static Mutex processMutex;

		/// <summary>
		/// Creates the named mutex without taking ownership and keeps it in a static field. It
		/// returns true when a mutex with that name already existed, which is how another running
		/// instance is detected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsProcessRunning(string mutexName)
		{
			bool createdNew;
			processMutex = new Mutex(false, mutexName, out createdNew);
			return !createdNew;
		}

		private bool reservedFlag;

		/// <summary>
		/// 授权监视器
		/// </summary>
		private AuthorizationMonitor licenseMonitor;

		/// <summary>
		/// 异常日志
		/// </summary>
		private IAgileLogger exceptionLogger;

		/// <summary>
		/// 运行日志
		/// </summary>
		private IAgileLogger runtimeLogger;

		/// <summary>
		/// Tcp 最大连接数
		/// </summary>
		private int maxConnectionCount;

		/// <summary>
		/// 为 true 时跳过授权检查
		/// </summary>
		private bool skipLicenseCheck;

		/// <summary>
		/// 主监听器
		/// </summary>
		private TcpListener tcpListener;

		/// <summary>
		/// 辅助监听器
		/// </summary>
		private TcpListener secondaryListener;

		/// <summary>
		/// 触发来自外部连接
		/// </summary>
		private EventSafeTrigger eventSafeTrigger;

		/// <summary>
		/// Written by the engine thread and read by other threads through IsClientConnected and
		/// GetStatusSnapshot, so it is volatile.
		/// </summary>
		private volatile bool isListening;

		private ConnectionCounter connectionCounter;

		private int sendBufferSize;

		private int receiveBufferSize;

		internal static bool isVerified;

		internal static bool isInitialized;

		private int reservedValue;

		private string licenseId;

		private string machineCode;

		private bool reservedOption;

		/// <summary>
		/// Chooses which checks RefreshListeners runs: Online checks server time, Dongle and
		/// DongleAndMachine check the dongle, and MachineBound and DongleAndMachine check the
		/// machine code.
		/// </summary>
		private LicenseStatus licenseStatus;

		private bool extraOption;

		internal static bool isTrialMode;

		private int detectIntervalMs;

		private ChannelState channelState;

		/// <summary>
		/// Set at the start of every DoDetect pass, so a snapshot showing an old value means the
		/// loop has stalled.
		/// </summary>
		private DateTime lastDetectTime;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string BuildCdKey(string source, int code)
		{
			// Gives the format that CheckCdKey reads back: the hash, then the code as lowercase
			// hex. For example, code 1000 adds "3e8".
			return SecurityHelper.MD5String2(source) + Convert.ToString(code, 16);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool CheckCdKey()
		{
			try
			{
				string cdKey = TimeHelper.GetCdKey();
				// At least 35 characters are needed: 32 for the hash plus the hex date part.
				if (string.IsNullOrEmpty(cdKey) || cdKey.Length < 35)
				{
					return false;
				}

				string keyHash = cdKey.Substring(0, 32);
				if (keyHash != SecurityHelper.MD5String2(licenseId))
				{
					return false;
				}

				// The hex suffix becomes a decimal number, which is split after its second digit.
				// For example, "3e8" gives 1000, which splits into "10" and "00" before the parts
				// are joined with the decoded text and parsed as a date.
				int datePart = int.Parse(cdKey.Substring(32), NumberStyles.AllowHexSpecifier);
				string dateText = datePart.ToString();
				string expireText = ResourceStringDecoder.DecodeResourceString(32232) + dateText.Substring(0, 2) + ResourceStringDecoder.DecodeResourceString(14076) + dateText.Substring(2) + ResourceStringDecoder.DecodeResourceString(32240);
				return DateTime.Now < DateTime.Parse(expireText);
			}
			catch (Exception ex)
			{
				// A bad hex value, a date number with fewer than two digits, or an unparseable
				// date all end here and count as expired.
				runtimeLogger.LogWithTime(ResourceStringDecoder.DecodeResourceString(32268) + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// 当一个 Tcp 连接被连接时引发
		/// </summary>
		internal event CbGeneric<NetworkStream, EndPoint> TcpConnectionEstablished;

		/// <summary>
		/// 如果正在监听, 则返回 true
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool IsClientConnected() {
return isListening;
}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetConnectionCounter(ConnectionCounter counter) {
connectionCounter = counter;
}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal int GetSendBufferSize() {
return sendBufferSize;
}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetSendBufferSize(int size) {
sendBufferSize = size;
}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal int GetReceiveBufferSize() {
return receiveBufferSize;
}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetReceiveBufferSize(int size) {
receiveBufferSize = size;
}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LogLicenseState(bool registered, bool authorized)
		{
			string tip = "";
			// A missing authorisation takes precedence over the machine-bound registration tip.
			if (!authorized)
			{
				tip = ResourceStringDecoder.DecodeResourceString(32590);
			}
			if (string.IsNullOrEmpty(tip) && licenseStatus == LicenseStatus.MachineBound && !registered)
			{
				tip = ResourceStringDecoder.DecodeResourceString(32626);
			}

			if (!registered || !authorized)
			{
				runtimeLogger.LogWithTime(ResourceStringDecoder.DecodeResourceString(32682) + tip);
				return;
			}
			runtimeLogger.LogWithTime(ResourceStringDecoder.DecodeResourceString(32774) + tip);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsConnectionAllowed()
		{
return licenseMonitor.IsActive();
}

		/// <summary>
		/// 启动此引擎
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshListeners()
		{
			// Each failed check logs its reason and returns before anything starts, so the
			// listeners stay stopped.
			if (!skipLicenseCheck)
			{
				if (licenseStatus == LicenseStatus.Online && !licenseMonitor.TryFetchServerTime())
				{
					runtimeLogger.LogWithTime(ResourceStringDecoder.DecodeResourceString(32870));
					return;
				}
				if (licenseStatus == LicenseStatus.Dongle || licenseStatus == LicenseStatus.DongleAndMachine)
				{
					string dongleMessage = null;
					if (!DongleAccess.TryGetKey(licenseId, out dongleMessage))
					{
						runtimeLogger.LogWithTime(ResourceStringDecoder.DecodeResourceString(32968) + dongleMessage);
						return;
					}
				}
				if (licenseStatus == LicenseStatus.MachineBound || licenseStatus == LicenseStatus.DongleAndMachine)
				{
					string machineMessage = null;
					string machineInfo = null;
					if (!MachineFingerprint.VerifyMachineCode(machineCode, out machineMessage, out machineInfo))
					{
						runtimeLogger.LogWithTime(ResourceStringDecoder.DecodeResourceString(33090) + machineMessage);
						return;
					}
				}
			}

			tcpListener.Start();
			if (secondaryListener != null)
			{
				secondaryListener.Start();
			}

			isListening = true;
			// A span of zero makes the engine call DoDetect back to back. Pacing comes only from
			// the detectIntervalMs sleeps inside DoDetect.
			base.DetectSpanInSecs = 0;
			base.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool DoDetect()
		{
			try
			{
				lastDetectTime = DateTime.Now;
				bool flag = true;
				if (!skipLicenseCheck)
				{
					// Requires SetConnectionCounter to have been called. For example, with a limit
					// of 100 and 100 open connections, flag is false and the listeners are stopped
					// until the count drops.
					flag = licenseMonitor.IsActive() && connectionCounter.GetConnectionCount() < maxConnectionCount;
				}

				if (!flag)
				{
					if (isListening)
					{
						isListening = false;
						tcpListener.Stop();
						if (secondaryListener != null)
						{
							secondaryListener.Stop();
						}
					}
					Thread.Sleep(detectIntervalMs);
					return true;
				}

				if (!isListening)
				{
					tcpListener.Start();
					if (secondaryListener != null)
					{
						secondaryListener.Start();
					}
					isListening = true;
				}

				Socket socket = null;
				channelState = ChannelState.CheckingPrimary;
				// The primary listener is served first, and the secondary one is checked only when
				// the primary has nothing pending, so one pass accepts at most one socket.
				if (tcpListener.Pending())
				{
					channelState = ChannelState.AcceptingPrimary;
					socket = tcpListener.AcceptSocket();
				}
				else if (secondaryListener != null)
				{
					channelState = ChannelState.CheckingSecondary;
					if (secondaryListener.Pending())
					{
						channelState = ChannelState.AcceptingSecondary;
						socket = secondaryListener.AcceptSocket();
					}
				}

				// With nothing pending, the pass sleeps for the interval instead of spinning.
				if (socket == null)
				{
					channelState = ChannelState.Idle;
					Thread.Sleep(detectIntervalMs);
					return true;
				}

				channelState = ChannelState.ConfiguringSocket;
				NetworkStream netStream;
				try
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
					channelState = ChannelState.CreatingStream;
					// The stream owns the socket from here on, so closing the stream closes the
					// socket. A failure before this point closes the socket here and rethrows to
					// the outer handler.
					netStream = new NetworkStream(socket, true);
				}
				catch
				{
					socket.Close();
					throw;
				}
				channelState = ChannelState.Dispatching;

				// The handler runs asynchronously and receives the stream together with the remote
				// endpoint.
				eventSafeTrigger.ActionAsyn<NetworkStream, EndPoint>(ResourceStringDecoder.DecodeResourceString(33180), TcpConnectionEstablished, netStream, socket.RemoteEndPoint);
				channelState = ChannelState.Idle;
			}
			catch (Exception ex)
			{
				// Faulted remains visible in snapshots until the next pass sets CheckingPrimary.
				channelState = ChannelState.Faulted;
				exceptionLogger.Log(ex, ResourceStringDecoder.DecodeResourceString(33232), ErrorLevel.High);
				Thread.Sleep(detectIntervalMs);
				return true;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] BuildHeaderBytes(int flag, int t, int hostip4)
		{
			// Packs three ints into 12 bytes in the platform's byte order. For example, on a
			// little-endian machine flag = 1 fills bytes 0 to 3 with 01 00 00 00.
			byte[] largeInt = new byte[12];
			BitConverter.GetBytes(flag).CopyTo(largeInt, 0);
			BitConverter.GetBytes(t).CopyTo(largeInt, 4);
			BitConverter.GetBytes(hostip4).CopyTo(largeInt, 8);
			return largeInt;
		}

		/// <summary>
		/// 获取当前状态快照
		/// </summary>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public StatusSnapshot GetStatusSnapshot()
		{
			// The at-limit flag is true when the count is greater than or equal to the maximum,
			// which is the same test that stops listening in DoDetect. This call requires
			// connectionCounter to be set.
			return new StatusSnapshot(lastDetectTime, isListening, licenseMonitor.IsActive(), connectionCounter.GetConnectionCount() >= maxConnectionCount, base.IsRunning, channelState);
		}

		/// <summary>
		/// 释放 Tcp 相关资源
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// The engine is stopped first so that DoDetect does not restart the listeners while
			// they are being shut down.
			base.Stop();
			tcpListener.Stop();
			if (secondaryListener != null)
			{
				secondaryListener.Stop();
			}
			isListening = false;
			licenseMonitor.StopWorker();
			// Closes the primary listener's underlying socket after stopping it.
			tcpListener.Server.Close();
		}

		/// <summary>
		/// A listener on the port (every address when bindAddress is empty). The licence monitor runs
		/// only when the licence is checked; the connection limit is the licence's.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal LicenseState(int port, bool skipLicenseCheck, string bindAddress, bool reservedOption, bool extraOption, string licenseId, string machineCode)
		{
			this.skipLicenseCheck = skipLicenseCheck;
			this.reservedOption = reservedOption;
			this.extraOption = extraOption;
			this.licenseId = licenseId;
			this.machineCode = machineCode;
			this.maxConnectionCount = YZPU5OfG9pdEQ2ZNomm.fc4ZThfjl86ayP0plG2.UB44xr4XhOo().kTq4x9C7wuC;
			// A non-empty bindAddress must parse as an IP address, or IPAddress.Parse throws.
			this.tcpListener = new TcpListener(string.IsNullOrEmpty(bindAddress) ? IPAddress.Any : IPAddress.Parse(bindAddress), port);
			this.eventSafeTrigger = new EventSafeTrigger();
			this.exceptionLogger = new EmptyAgileLogger();
			this.runtimeLogger = new EmptyAgileLogger();
			// The detect loop waits 10 ms when idle, when the licence blocks connections, or after
			// an error.
			this.detectIntervalMs = 10;
			this.licenseMonitor = new AuthorizationMonitor();
			// When checks are skipped, the monitor is created but its worker never starts.
			if (!skipLicenseCheck)
			{
				this.licenseMonitor.StartWorker();
			}
		}

		/// <summary>
		/// Sets the shared flags to their defaults before any instance exists; no mutex is held
		/// until IsProcessRunning runs.
		/// </summary>
		static LicenseState()
		{
			isVerified = false;
			isInitialized = true;
			processMutex = null;
			isTrialMode = false;
		}
	}
}

#pragma warning restore 01591
