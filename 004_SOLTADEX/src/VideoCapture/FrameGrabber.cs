using ESBasic;
using ESBasic.Loggers;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SOLTADEX.Engine.DShow.Core;
using CameraCapture;
using GuidNames;
using Localization;

namespace VideoCapture
{
	/// <summary>
	/// 捕获视频。使用DirectShow技术的Callback机制，不是Handler。
	/// </summary>
	internal class FrameGrabber : ISampleGrabberCB, CaptureDeviceBase
	{
        #region 构造相关

        private bool debug;
        private IAgileLogger logger;
        private int cameraIndex;
		private int frameRate;
		private Size frameSize;
		private Guid resType;
		private CaptureState captureState;
		private DeviceInfo device;
		private Thread observerThread;
		private ManualResetEvent observerStopEvent;
		private byte[] frameBuffer;
		private string deviceId;
		private string moniker;
        #endregion

        #region 事件相关

        /// <summary>
        /// Raising this event or the error event with no subscribers throws NullReferenceException.
        /// BufferCB checks for subscribers first, but the observer thread does not.
        /// </summary>
        private event CbGeneric<IntPtr, int> OnFrameComing;

        private event CbGeneric<Exception> OnOccurException;

        public void AddFrameReceived(CbGeneric<IntPtr, int> handler)
        {
            this.OnFrameComing += handler;
        }

        public void RemoveFrameReceived(CbGeneric<IntPtr, int> handler)
        {
            this.OnFrameComing -= handler;
        }

        public void AddErrorReceived(CbGeneric<Exception> handler)
        {
            this.OnOccurException += handler;
        }

        public void RemoveErrorReceived(CbGeneric<Exception> handler)
        {
            this.OnOccurException -= handler;
        }

        public bool IsBusy()
        {
            return false;
        }

        public bool IsReady()
        {
            return false;
        }

        #endregion

        #region 索引、设置属性值

        /// <summary>
        /// 必须在TryStart之前执行
        /// </summary>
		public CaptureState Configure(int index, Size size, int fps)
		{
            // Configure must run before TryStart, since TryStart reads device and moniker.
            cameraIndex = index;
			frameSize = size;
			frameRate = fps;
			// Integer division: 30 fps gives 33 ms. A zero fps throws DivideByZeroException, and
			// above 1000 fps the interval becomes 0, so no frame is ever throttled.
			interval = 1000 / frameRate;

			DeviceEnumerator enumerator = new DeviceEnumerator(BufferMode.VideoInputDevice);
			// The index is checked against the devices present at this moment. An out-of-range
			// index throws, after the fields above have already been overwritten.
			if (index < 0 || index >= enumerator.Count)
			{
				throw new Exception(string.Format("设备索引号：{0}不合法。", index));
			}

			if (debug)
			{
				logger.LogWithTime(string.Format("SetCameraByIndexOrName, Index:{0}, Width:{1}, Height:{2}", cameraIndex, size.Width, size.Height));
			}

			device = enumerator.GetDevice(index);
			moniker = device.MonikerString;

			// Monikers with more than two '#'-separated parts are treated as USB devices, and the
			// third part is kept as the device id. For other devices deviceId keeps its previous
			// value.
			string[] parameters = moniker.Split('#');
			bool isUsb = parameters.Length > 2;
            if (isUsb)
            {
                deviceId = parameters[2];
            }

			// The chosen subtype decides the capture state. Any subtype outside the four known
			// ones yields Unsupported, which is still returned to the caller instead of being
			// thrown.
			resType = CameraManager.FindMatchingSubType(cameraIndex, size, frameRate);
			if (resType == GuidNameResolver.SessionIdGuid)
			{
				captureState = CaptureState.Session;
			}
			else if (resType == GuidNameResolver.EndpointIdGuid)
			{
				captureState = CaptureState.Endpoint;
			}
			else if (resType == GuidNameResolver.ContextIdGuid)
			{
				captureState = CaptureState.Context;
			}
			else if (resType == GuidNameResolver.LegacyIdGuid)
			{
				captureState = CaptureState.Legacy;
			}
			else
			{
				captureState = CaptureState.Unsupported;
			}

			return captureState;
		}

		/// <summary>
		/// 须在调用TryStart之前设置。
		/// </summary>
		public void ChangeFrameRate(int fps)
		{
			frameRate = fps;
			// The same integer interval rule as in Configure applies here, including the
			// divide-by-zero on 0 fps.
			interval = 1000 / frameRate;
		}
		#endregion

		#region Start 和 Stop

		public bool TryStart()
		{
            // Starting from this named device is refused: no thread is created and false is
            // returned.
            if (device.Name == ResourceCipher.ReadEmbeddedString(1626))
            {
                return false;
            }

            lock (this)
            {
                // Calling TryStart repeatedly while a thread exists has no further effect and
                // still returns true.
                if (this.observerThread == null)
                {
                    if (string.IsNullOrEmpty(moniker))
                    {
                        throw new System.ArgumentException("视频设备不存在。");
                    }

                    this.observerStopEvent = new ManualResetEvent(false);
                    this.observerThread = new Thread(ObserverThreadProc);
                    this.observerThread.Name = moniker;
                    this.observerThread.Start();
                }
            }
            return true;
		}

		public void Stop()
		{
			lock (this)
			{
                if (this.observerThread != null)
                {
                    this.observerStopEvent.Set();
                    // Join waits for the observer thread to leave its loop and release the graph.
                    // Calling Stop from the observer thread itself would deadlock, which is why
                    // that thread uses StopAsync.
                    this.observerThread.Join();
                    this.observerThread = null;
                }
            }
		}

		public void StopAsync()
		{
			Task.Run(Stop);
		}

		#endregion

		#region 主观察者线程

		private void ObserverThreadProc()
		{
			object comobj = null, comobj1 = null, comobj2 = null, comobj3 = null;
			ICaptureGraphBuilder2 capGraph = null;
			IFilterGraph2 graphBuilder = null;
			IBaseFilter captureFilter = null;
            IBaseFilter grabberFilter = null;
            ISampleGrabber grabber = null;
            IMediaControl control = null;

            try
            {
                Type capGraphType = Type.GetTypeFromCLSID(ClsIds.CaptureGraphBuilder2);
                comobj = Activator.CreateInstance(capGraphType);
                capGraph = (ICaptureGraphBuilder2)comobj;
                Type graphType = Type.GetTypeFromCLSID(ClsIds.FilterGraph);
                comobj1 = Activator.CreateInstance(graphType);
                graphBuilder = (IFilterGraph2)comobj1;
                capGraph.SetFiltergraph((IGraphBuilder)graphBuilder);
                comobj2 = DeviceInfo.CreateFilter(moniker);
                captureFilter = (IBaseFilter)comobj2;
                Type grabberType = Type.GetTypeFromCLSID(ClsIds.SampleGrabber);
                comobj3 = Activator.CreateInstance(grabberType);
                grabber = (ISampleGrabber)comobj3;
                grabberFilter = (IBaseFilter)comobj3;
                graphBuilder.AddFilter(captureFilter, "Video Capture");
                graphBuilder.AddFilter(grabberFilter, "Sample Grabber");

                MediaTypeInfo mt = new MediaTypeInfo();
                mt.majorType = PinDirection.Video;
                mt.subType = resType;
                var grabberRe = grabber.SetMediaType(mt);
                if (grabberRe != 0)
                {
                    OnOccurException(new Exception("摄像设备不能输出RGB24格式！"));
                    // StopAsync is needed because the observer thread cannot join itself. After it
                    // returns, the background Stop clears observerThread.
                    StopAsync();
                    return;
                }
                if (debug)
                {
                    logger.LogWithTime(string.Format("Grabber正确设置 视频类型Subtype为{0}, AMMediaType.Set()返回:{1}", GuidNameResolver.NameFromGuid(resType), grabberRe));
                }

                // Samples are not buffered inside the grabber; frames arrive only through the
                // callback.
                grabber.SetBufferSamples(false);
                grabber.SetOneShot(false);
                // A mode of 1 selects BufferCB, so SampleCB is never given data.
                grabber.SetCallback(this, 1); // 与回调函数建立连接！

                object comobj_temp;
                capGraph.FindInterface(PinCategories.Capture, PinDirection.Video, captureFilter, typeof(IAMStreamConfig).GUID, out comobj_temp);
                if (comobj_temp == null)
                {
                    OnOccurException(new Exception("摄像设备硬件不支持输出压缩流，捕获程序无法完成。"));
                    StopAsync();
                    return;
                }
                IAMStreamConfig config = (IAMStreamConfig)comobj_temp;
                bool isCapabilityExisting = false;
                VideoStreamCaps CompatibleConfig = default(VideoStreamCaps);

                //取得摄像设备支持的 format
                int capabilityCount, capabilitySize;
                config.GetNumberOfCapabilities(out capabilityCount, out capabilitySize);
                // The first capability whose subtype matches resType and whose size exactly
                // matches frameSize wins. There is no fallback to a nearby size.
                for (int i = 0; i < capabilityCount; ++i)
                {
                    CapsBuffer scc = new CapsBuffer();
                    int capsResult = config.GetStreamCaps(i, out mt, scc);

                    if (mt.subType == resType)
                    {
                        VideoStreamCaps v = (VideoStreamCaps)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoStreamCaps));
                        if (v.BmiHeader.Width == frameSize.Width && v.BmiHeader.Height == frameSize.Height)
                        {
                            CompatibleConfig = v;
                            isCapabilityExisting = true;
                            break;
                        }
                    }
                }
                if (!isCapabilityExisting)
                {
                    string str = string.Format("摄像设备硬件不支持请求的捕获地址范围。 Index={0}，Width={1}，Height={2}", cameraIndex, frameSize.Width, frameSize.Height);
                    logger.LogWithTime(str);
                    OnOccurException(new Exception(str));
                    StopAsync();
                    return;
                }
                if (debug)
                {
                    logger.LogWithTime(string.Format("视频输出分辨率：{0} * {1}，FrameInterval:{2}", CompatibleConfig.BmiHeader.Width, CompatibleConfig.BmiHeader.Height, CompatibleConfig.BmiHeader.BitCount, CompatibleConfig.AvgTimePerFrame));
                }

                // The matched capability is written back into the format block so that SetFormat
                // applies that exact size.
                Marshal.StructureToPtr(CompatibleConfig, mt.formatPtr, false);
                int hr = config.SetFormat(mt);
                if (debug)
                {
                    logger.LogWithTime(string.Format("在视频流 {0} 上设置了新的显示设置,IAMStreamConfig 的设置 SetFormat(mt) 返回 {1}", GuidNameResolver.NameFromGuid(mt.subType), hr));
                }

                // 将 视频流 传到Grabber中
                capGraph.RenderStream(PinCategories.Capture, PinDirection.Video, captureFilter, null, grabberFilter);

                // obtain media type
                var gh = grabber.GetConnectedMediaType(mt);
                if (debug)
                {
                    logger.LogWithTime(string.Format("Grabber中读取回来的 MediaSubType为:{0}", gh));
                }
                // mt is disposed before the graph runs and is not used afterwards.
                mt.Dispose();
                //正式执行
                control = (IMediaControl)graphBuilder;
                int hr2 = control.Run();
                if (hr2 != 0)
                {
                    OnOccurException(new Exception("摄像设备被其他程序独占，无法启动。"));
                    // On this path Stop is not scheduled, so observerThread stays set and TryStart
                    // will not start a new thread until Stop is called.
                    return;
                }

                // The thread stays here, polling every 100 ms, until Stop sets the event. The
                // graph keeps running until then.
                while (!observerStopEvent.WaitOne(0, true))
                {
                    Thread.Sleep(100);
                }
                // The graph is stopped on this thread, before the finally block releases the COM
                // objects it uses.
                control.StopWhenReady();
            }
			catch (Exception ex)
			{
				logger.Log(ex, "MFGenaral.CaptureObserver.ObserverThreadProc([Error])", ErrorLevel.High);
				OnOccurException(ex);
				StopAsync();
			}
			finally
			{
                capGraph = null;
                graphBuilder = null;
                captureFilter = null;
                grabberFilter = null;
                grabber = null;
                control = null;

                // The COM objects are released in the order filter graph, capture filter, grabber,
                // and then graph builder. They are released whether the thread ends normally,
                // early or through an exception.
                if (comobj1 != null)
                {
                    Marshal.ReleaseComObject(comobj1);
                    comobj1 = null;
                }
                if (comobj2 != null)
                {
                    Marshal.ReleaseComObject(comobj2);
                    comobj2 = null;
                }
                if (comobj3 != null)
                {
                    Marshal.ReleaseComObject(comobj3);
                    comobj3 = null;
                }
                if (comobj != null)
                {
                    Marshal.ReleaseComObject(comobj);
                    comobj = null;
                }
            }
		}
		#endregion

		#region 回调相关

		/// <summary>
		/// ISampleGrabberCB 要求实现的接口方法；本类采用BufferCB回调，此处不做处理。
		/// </summary>
		public int SampleCB(double SampleTime, IntPtr ptrSample)
		{
			return 0;
		}

        DateTime dtStart;
        int interval;
        /// <summary>
        /// 视频数据回调；且需要处理丢帧操作。
        /// </summary>
        public int BufferCB(double time, IntPtr pBuffer, int bufferLen)
        {
            // Frame throttle: a frame is dropped when less than 80% of the interval has passed
            // since the last frame was passed on. Example: at 25 fps the interval is 40 ms, so
            // frames arriving within 32 ms of the last one are dropped.
            var offset = DateTime.Now - dtStart;
            // A zero or negative offset (first frame, when dtStart is still its default, or a
            // clock step backwards) is never dropped.
            if (offset.TotalMilliseconds > 0 && offset.TotalMilliseconds <= interval * 0.8)
            {
                return 0;
            }

            // The timestamp is reset only for frames that are passed on, so dropped frames do not
            // push back the next accepted one.
            dtStart = DateTime.Now;
            if (this.OnFrameComing != null)
            {
                // The buffer pointer is only valid for the duration of this callback; handlers
                // must copy the data before returning.
                this.OnFrameComing(pBuffer, bufferLen);
            }

            return 0;
        }

        #endregion

        public void Close() { }
	}
}
