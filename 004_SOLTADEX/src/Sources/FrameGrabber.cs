/*
 * Drives one DirectShow video capture device and hands each captured frame buffer to subscribers.
 * Configure must run first: it finds the device by index, records its path and size, and maps the
 * negotiated media subtype to a CameraImageType. Start runs CaptureLoop on a dedicated thread,
 * which builds a graph from the source filter to a sample grabber, picks the capability matching
 * the requested subtype and size, and then polls a stop event. The grabber calls BufferCB per
 * frame, and BufferCB drops frames that arrive faster than the configured rate. Failures inside
 * the loop go to the error listeners and trigger an asynchronous Stop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESBasic;
using ESBasic.Loggers;
using System.Text.RegularExpressions;
using System.IO.Compression;
using SOLTADEX.Engine.DShow.Core;
using System.Security.Cryptography.X509Certificates;

namespace Sources
{
	class FrameGrabber: ISampleGrabberCB,CameraDeviceBase
	{
		bool logEnabled = default;
		IAgileLogger logger = default;
		int deviceIndex = default;
		int frameRate = default;
		Size frameSize = default;
		/// <summary>
		/// Media subtype chosen by Configure; CaptureLoop asks the grabber for it and matches
		/// stream capabilities against it.
		/// </summary>
		Guid subType = default;
		CameraImageType imageType = default;
		CameraMoniker moniker = default;
		Thread captureThread = default;
		ManualResetEvent stopEvent = default;
		byte[] frameBuffer = default;
		/// <summary>
		/// Third '#'-separated segment of the device path; it stays unset when the path has fewer
		/// than three segments.
		/// </summary>
		string deviceInstanceId = default;
		/// <summary>
		/// Starts null, so readers must check it before invoking.
		/// </summary>
		CbGeneric<IntPtr, int> frameHandler = default;
		string devicePath = default;
		/// <summary>
		/// Starts as an empty delegate, and removal only takes out handlers added later, so it can
		/// be invoked without a null check.
		/// </summary>
		CbGeneric<Exception> errorHandler = delegate { };
		/// <summary>
		/// Time of the last frame passed on; its default of DateTime.MinValue lets the first frame
		/// through.
		/// </summary>
		DateTime lastFrameTime = default;
		/// <summary>
		/// Minimum spacing between delivered frames in milliseconds, by integer division: a rate of
		/// 30 gives 33.
		/// </summary>
		int frameInterval = default;

		public event CbGeneric<IntPtr, int> FrameCaptured
		{
			add
			{
				AddFrameListener(value);
			}
			remove
			{
				RemoveFrameListener(value);
			}
		}

		public event CbGeneric<Exception> CaptureError
		{
			add
			{
				AddErrorListener(value);
			}
			remove
			{
				RemoveErrorListener(value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddFrameListener(CbGeneric<IntPtr, int> handler)
		{
			// Lock-free update: if another thread replaced the delegate between the read and the
			// exchange, CompareExchange returns that newer value and the loop combines again from
			// it.
			CbGeneric<IntPtr, int> current = frameHandler;
			CbGeneric<IntPtr, int> previous;
			do
			{
				previous = current;
				CbGeneric<IntPtr, int> combined = (CbGeneric<IntPtr, int>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref frameHandler, combined, previous);
			}
			while (!ReferenceEquals(current, previous));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveFrameListener(CbGeneric<IntPtr, int> handler)
		{
			CbGeneric<IntPtr, int> current = frameHandler;
			CbGeneric<IntPtr, int> previous;
			do
			{
				previous = current;
				// Removing a handler that was never added leaves the list unchanged, so the
				// exchange still succeeds and the loop ends.
				CbGeneric<IntPtr, int> remaining = (CbGeneric<IntPtr, int>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref frameHandler, remaining, previous);
			}
			while (!ReferenceEquals(current, previous));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddErrorListener(CbGeneric<Exception> handler)
		{
			CbGeneric<Exception> current = errorHandler;
			CbGeneric<Exception> previous;
			do
			{
				previous = current;
				CbGeneric<Exception> combined = (CbGeneric<Exception>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref errorHandler, combined, previous);
			}
			while (!ReferenceEquals(current, previous));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveErrorListener(CbGeneric<Exception> handler)
		{
			CbGeneric<Exception> current = errorHandler;
			CbGeneric<Exception> previous;
			do
			{
				previous = current;
				CbGeneric<Exception> remaining = (CbGeneric<Exception>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref errorHandler, remaining, previous);
			}
			while (!ReferenceEquals(current, previous));
		}

		/// <summary>
		/// Both flags are constant false here.
		/// </summary>
		public bool IsStreamingPaused => false;

		public bool IsCaptureBlocked => false;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CameraImageType Configure(int index, Size size, int rate)
		{
			// These fields are assigned before the index check, so a bad index throws after they
			// have already changed.
			deviceIndex = index;
			frameSize = size;
			frameRate = rate;
			// A rate of zero throws DivideByZeroException here.
			frameInterval = 1000 / frameRate;
			CameraEnumerator enumerator = new CameraEnumerator(CameraSource.FilterCategory.VideoInputDevice);
			if (index < 0 || index >= enumerator.Count)
				throw new Exception(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(1388), index));
			if (logEnabled)
				logger.LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(1480), deviceIndex, size.Width, size.Height));
			moniker = enumerator.GetMoniker(index);
			devicePath = moniker.DevicePath;
			// Example: a path "a#b#c#d" splits into four parts and deviceInstanceId becomes "c".
			string[] parts = devicePath.Split('#');
			if (parts.Length > 2)
				deviceInstanceId = parts[2];
			subType = CameraProbing.CameraFormats.FindSubType(deviceIndex, size, frameRate);
			// Any subtype outside these four yields Unknown, and the capture loop still requests
			// that subtype from the grabber.
			if (subType == MediaFormats.ImageTypeConverter.SubTypeThree)
				imageType = CameraImageType.RGB24;
			else if (subType == MediaFormats.ImageTypeConverter.SubTypeTwo)
				imageType = CameraImageType.MJPG;
			else if (subType == MediaFormats.ImageTypeConverter.SubTypeNine)
				imageType = CameraImageType.YUY2;
			else if (subType == MediaFormats.ImageTypeConverter.SubTypeOne)
				imageType = CameraImageType.I420;
			else
				imageType = CameraImageType.Unknown;
			return imageType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ChangeFrameRate(int rate)
		{
			frameRate = rate;
			// Only BufferCB's throttle uses this, so a running capture picks it up without a
			// restart and the device format is left unchanged.
			frameInterval = 1000 / frameRate;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Start()
		{
			// Returns false without starting when the moniker's name equals one resource string; a
			// moniker must already be set by Configure.
			if (moniker.Name == Resources.ResourceStringDecoder.DecodeResourceString(1626))
			{
				return false;
			}
			lock (this)
			{
				// A second Start while the thread runs returns true without creating another
				// thread.
				if (captureThread == null)
				{
					if (devicePath == null || devicePath == string.Empty)
						throw new ArgumentException(Resources.ResourceStringDecoder.DecodeResourceString(1650));
					stopEvent = new ManualResetEvent(false);
					captureThread = new Thread(new ThreadStart(CaptureLoop));
					captureThread.Name = devicePath;
					captureThread.Start();
				}
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Stop()
		{
			lock (this)
			{
				if (captureThread != null)
				{
					// The capture loop polls this event every 100 ms, so Join can wait up to about
					// that long plus graph teardown.
					stopEvent.Set();
					captureThread.Join();
					captureThread = null;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StopAsync()
		{
			// The capture thread calls this on failure; calling Stop directly there would Join its
			// own thread, so Stop runs on the thread pool and waits for the loop to return.
			System.Threading.Tasks.Task.Run(Stop);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void CaptureLoop()
		{
			object graphBuilderObject = null, filterGraphObject = null, sourceObject = null, grabberObject = null;
			ICaptureGraphBuilder2 captureGraphBuilder = null;
			IFilterGraph2 filterGraph = null;
			IBaseFilter sourceFilter = null;
			IBaseFilter grabberFilter = null;
			ISampleGrabber sampleGrabber = null;
			IMediaControl mediaControl = null;
			try
			{
				try
				{
					System.Type comType = System.Type.GetTypeFromCLSID(ComClassRegistry.ClassIds.CaptureGraphBuilder2);
					graphBuilderObject = System.Activator.CreateInstance(comType);
					captureGraphBuilder = (ICaptureGraphBuilder2)graphBuilderObject;
					comType = System.Type.GetTypeFromCLSID(ComClassRegistry.ClassIds.FilterGraph);
					filterGraphObject = System.Activator.CreateInstance(comType);
					filterGraph = (IFilterGraph2)filterGraphObject;
					// The builder needs the graph attached before FindInterface and RenderStream
					// can work on its filters.
					captureGraphBuilder.SetFiltergraph((IGraphBuilder)(object)filterGraph);
					sourceObject = CameraMoniker.CreateFilter(devicePath);
					sourceFilter = (IBaseFilter)sourceObject;
					comType = System.Type.GetTypeFromCLSID(ComClassRegistry.ClassIds.SampleGrabber);
					grabberObject = System.Activator.CreateInstance(comType);
					sampleGrabber = (ISampleGrabber)grabberObject;
					grabberFilter = (IBaseFilter)grabberObject;
					filterGraph.AddFilter(sourceFilter, Resources.ResourceStringDecoder.DecodeResourceString(1336));
					filterGraph.AddFilter(grabberFilter, Resources.ResourceStringDecoder.DecodeResourceString(1352));
					MediaStructs.MediaTypeRequest mediaType = new MediaStructs.MediaTypeRequest();
					mediaType.MajorType = PinDirection.Video;
					mediaType.SubType = subType;
					int hr = sampleGrabber.SetMediaType(mediaType);
					if (hr != 0)
					{
						errorHandler(new Exception(Resources.ResourceStringDecoder.DecodeResourceString(1712)));
						StopAsync();
						return;
					}
					if (logEnabled)
					{
						logger.LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(1820), MediaFormats.ImageTypeConverter.GetFormatName(subType), hr));
					}
					sampleGrabber.SetBufferSamples(false);
					sampleGrabber.SetOneShot(false);
					// Mode 1 makes the grabber call BufferCB with a pointer and length; SampleCB
					// goes unused.
					sampleGrabber.SetCallback(this, 1);
					object streamConfigObject;
					captureGraphBuilder.FindInterface(StreamCategories.PinCategory.Capture, PinDirection.Video, sourceFilter, typeof(IAMStreamConfig).GUID, out streamConfigObject);
					if (streamConfigObject == null)
					{
						errorHandler(new Exception(Resources.ResourceStringDecoder.DecodeResourceString(1946)));
						StopAsync();
						return;
					}
					IAMStreamConfig streamConfig = (IAMStreamConfig)streamConfigObject;
					bool found = false;
					VideoConfigTypes.NativeMediaType format = new VideoConfigTypes.NativeMediaType();
					// The request struct is disposed before GetStreamCaps reuses the variable as
					// an out parameter for each capability.
					mediaType.Dispose();
					streamConfig.GetNumberOfCapabilities(out int capabilityCount, out int capabilitySize);
					// Takes the first capability whose subtype matches and whose bitmap width and
					// height equal the requested size; the frame rate plays no part in the match.
					for (int capabilityIndex = 0; capabilityIndex < capabilityCount; capabilityIndex++)
					{
						StreamCapsTypes.StreamCapsBuffer caps = new StreamCapsTypes.StreamCapsBuffer();
						int capsResult = streamConfig.GetStreamCaps(capabilityIndex, out mediaType, caps);
						if (mediaType.SubType == subType)
						{
							VideoConfigTypes.NativeMediaType candidate = (VideoConfigTypes.NativeMediaType)Marshal.PtrToStructure(mediaType.FormatPtr, typeof(VideoConfigTypes.NativeMediaType));
							if (candidate.BmiHeader.Width == frameSize.Width && candidate.BmiHeader.Height == frameSize.Height)
							{
								format = candidate;
								found = true;
								// On a match the loop breaks before Dispose, so mediaType stays
								// valid and its FormatPtr is rewritten and passed to SetFormat
								// below.
								break;
							}
						}
						mediaType.Dispose();
					}
					if (!found)
					{
						string message = string.Format(Resources.ResourceStringDecoder.DecodeResourceString(1988), deviceIndex, frameSize.Width, frameSize.Height);
						logger.LogWithTime(message);
						errorHandler(new Exception(message));
						StopAsync();
						return;
					}
					if (logEnabled)
					{
						logger.LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(2110), format.BmiHeader.Width, format.BmiHeader.Height, format.BmiHeader.BitCount, format.AvgTimePerFrame));
					}
					// Copies the chosen format back into the media type's format block so
					// SetFormat applies those exact dimensions.
					Marshal.StructureToPtr<VideoConfigTypes.NativeMediaType>(format, mediaType.FormatPtr, false);
					int setFormatResult = streamConfig.SetFormat(mediaType);
					if (logEnabled)
					{
						logger.LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(2284), MediaFormats.ImageTypeConverter.GetFormatName(mediaType.SubType), setFormatResult));
					}
					// Connects the source's capture pin to the grabber; the renderer argument is
					// null, so frames end at the grabber.
					captureGraphBuilder.RenderStream(StreamCategories.PinCategory.Capture, PinDirection.Video, sourceFilter, null, grabberFilter);
					int connectedResult = sampleGrabber.GetConnectedMediaType(mediaType);
					if (logEnabled)
					{
						logger.LogWithTime(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(2406), connectedResult));
					}
					mediaType.Dispose();
					mediaControl = (IMediaControl)filterGraphObject;
					int runResult = mediaControl.Run();
					if (runResult < 0)
					{
						errorHandler(new Exception(Resources.ResourceStringDecoder.DecodeResourceString(2540)));
						StopAsync();
						return;
					}
					// Polls the stop event with a zero timeout and sleeps 100 ms between checks;
					// frames keep arriving on DirectShow's own thread meanwhile.
					while (!stopEvent.WaitOne(0, true))
					{
						Thread.Sleep(100);
					}
					mediaControl.StopWhenReady();
				}
				catch (System.Exception ex)
				{
					logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(2584), ErrorLevel.Standard);
					errorHandler(ex);
					StopAsync();
				}
			}
			finally
			{
				// These interface variables point to the same runtime wrappers as the object
				// variables, so only the objects are released below.
				captureGraphBuilder = null;
				filterGraph = null;
				sourceFilter = null;
				grabberFilter = null;
				sampleGrabber = null;
				mediaControl = null;
				if (filterGraphObject != null)
				{
					Marshal.ReleaseComObject(filterGraphObject);
					filterGraphObject = null;
				}
				if (sourceObject != null)
				{
					Marshal.ReleaseComObject(sourceObject);
					sourceObject = null;
				}
				if (grabberObject != null)
				{
					Marshal.ReleaseComObject(grabberObject);
					grabberObject = null;
				}
				if (graphBuilderObject != null)
				{
					Marshal.ReleaseComObject(graphBuilderObject);
					graphBuilderObject = null;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int SampleCB(double sampleTime, IntPtr sample)
		{
			// Not called, since the callback mode set in CaptureLoop selects BufferCB.
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int BufferCB(double sampleTime, IntPtr buffer, int bufferLength)
		{
			TimeSpan elapsed = System.DateTime.Now - lastFrameTime;
			// Example at 25 fps: frameInterval is 40, so a frame within 32 ms of the last
			// delivered one is dropped; a zero or negative elapsed time is not dropped.
			if (elapsed.TotalMilliseconds > 0.0 && elapsed.TotalMilliseconds <= frameInterval * 0.8)
			{
				return 0;
			}
			lastFrameTime = System.DateTime.Now;
			// Copying to a local keeps a concurrent removal from nulling the handler between the
			// check and the call.
			CbGeneric<IntPtr, int> handler = frameHandler;
			if (handler != null)
			{
				handler(buffer, bufferLength);
			}
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close()
		{
		}
	}
}
