using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Size = System.Drawing.Size;
using SOLTADEX.Engine.DShow.Core;
using SOLTADEX.Passive;
using System.Runtime.InteropServices;
using GuidNames;
using Localization;

namespace CameraCapture
{
    /// <summary>
    /// Stateless helpers over DirectShow. Every query builds a fresh DeviceEnumerator, so results
    /// follow the devices present at call time.
    /// </summary>
    internal static class CameraManager
    {
        /// <summary>
        /// Holds the list from the last successful GetCapabilities call, whichever device it came
        /// from. It is returned when a device is missing or a query throws.
        /// </summary>
        private static List<CameraCapability> cachedCapabilities;
        /// <summary>
        /// Kept in ascending order. GetClosestSize relies on this order to break ties in favour of
        /// the smaller size.
        /// </summary>
        private static List<Size> standardSizes;
        static CameraManager()
        {
            standardSizes = new List<Size>()
            {
                new Size(320,240),
                new Size(640,480),
                new Size(720,480),
                new Size(1280,720),
                new Size(1920,1080),
                new Size(2560,1440)
            };
            cachedCapabilities = new List<CameraCapability>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetDeviceCount()
        {
            // Counts afresh on each call, so a camera plugged in or removed shows up on the next
            // call.
            DeviceEnumerator directShow = new DeviceEnumerator(BufferMode.Go56RLk06);
            return directShow.Count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<CameraInformation> GetCameras()
        {
            try
            {
                List<CameraInformation> re = new List<CameraInformation>();
                DeviceEnumerator directShow = new DeviceEnumerator(BufferMode.Go56RLk06);
                int i = 0;
                // Position in enumeration order becomes the device index. The other methods look
                // devices up by that same index, so the order must stay stable between calls.
                foreach (DeviceInfo tran in directShow)
                {
                    var cps = GetCapabilities(i);

                    re.Add(new CameraInformation(i, tran.E63J1fsXE, tran.txhyV03TR, cps));
                    i++;
                }
                return re;
            }
            catch (Exception)
            {
                // Any failure while listing yields an empty list rather than a partial one.
                return new List<CameraInformation>();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<CameraCapability> GetCapabilities(int deviceIndex)
        {
            List<CameraCapability> list = new List<CameraCapability>();
            try
            {
                DeviceEnumerator directShow = new DeviceEnumerator(BufferMode.Go56RLk06);

                var device = directShow.FGbnpwsjK(deviceIndex);
                if(device == null)
                {
                    // An index with no device gets the cached list. That list may be empty or may
                    // belong to another device.
                    return cachedCapabilities;
                }
                var devicePath = device.txhyV03TR;
                var filter = (IBaseFilter)DeviceInfo.IyWjdyD9e(devicePath);
                Type type = Type.GetTypeFromCLSID(ClsIds.TbcxcvejSM);
                var builder = (ICaptureGraphBuilder2)Activator.CreateInstance(type);
                object config = null;
                // Only the capture-category output pin is queried. A device exposing no
                // IAMStreamConfig there gets an empty list, and that empty list is also cached.
                builder.FindInterface(PinCategories.febddW6hE6, PinDirection.mIxxBiyLjV, filter, typeof(IAMStreamConfig).GUID, out config);
                if (config != null)
                {
                    var streamConfig = (IAMStreamConfig)config;
                    var caps = StreamCapsInfo.d4YE7SAoS(streamConfig);
                    foreach (var cap in caps)
                    {
                        list.Add(new CameraCapability(new Size(cap.NlTOK9WOe.Width, cap.NlTOK9WOe.Height), cap.U8CfJGBHP, cap.LF2YxghHg));
                    }
                }
                // Replaced only on success, so a later failure still returns this list.
                cachedCapabilities = list;
                return list;
            }
            catch
            {
                return cachedCapabilities;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SupportsSize(int deviceIndex, Size size)
        {
            int _;
            return TryGetMaxFrameRate(deviceIndex, size, out _);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetMaxFrameRate(int deviceIndex, Size size, out int maxFrameRate)
        {
            maxFrameRate = 0;
            // An empty list here comes either from a device without capabilities or from an empty
            // cache.
            List<CameraCapability> caps = GetCapabilities(deviceIndex);

            if (caps.Count == 0)
            {
                maxFrameRate = 0;
                return false;
            }

            foreach (CameraCapability cap in caps)
            {
                // Needs an exact width and height match. The first matching entry decides the
                // frame rate, even if a later entry with the same size reports a higher one.
                if (cap.VideoSize != size)
                {
                    continue;
                }
                maxFrameRate = cap.MaxFrameRate;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Cheaper than CheckDeviceState because it builds no graph. For that reason it never
        /// reports InUsing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DeviceState GetDeviceState(int deviceIndex)
        {
            // GetDeviceCount re-enumerates, so an index that was valid earlier can become
            // NotExist.
            if (deviceIndex < 0 || deviceIndex >= GetDeviceCount())
            {
                return DeviceState.NotExist;
            }
            if (GetCapabilities(deviceIndex).Count == 0)
            {
                return DeviceState.Invalid;
            }
            var d = new DeviceEnumerator(BufferMode.Go56RLk06);
            var path = d.FGbnpwsjK(deviceIndex).txhyV03TR;
            var result = path != null && path != string.Empty ? DeviceState.Normal : DeviceState.Invalid;
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DeviceState CheckDeviceState(int deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= GetDeviceCount())
            {
                return DeviceState.NotExist;
            }
            if (GetCapabilities(deviceIndex).Count == 0)
            {
                return DeviceState.Invalid;
            }
            var d = new DeviceEnumerator(BufferMode.Go56RLk06);
            var path = d.FGbnpwsjK(deviceIndex).txhyV03TR;
            if (path == null || path == string.Empty)
            {
                return DeviceState.Invalid;
            }

            // The graph is built only to learn whether the camera can be started. Each COM object
            // is held in an obj variable so the finally block can release it on every exit path.
            ICaptureGraphBuilder2 icaptureGraphBuilder22 = null;
            IMediaControl imediaControl2 = null;
            object obj = null;
            object obj2 = null;
            object obj3 = null;
            object obj4 = null;
            IFilterGraph2 ifilterGraph = null;
            IBaseFilter sourceFilter = null;
            IBaseFilter grabberBase = null;
            ISampleGrabber sampleGrabber = null;

            try
            {
                Type typeFromCLSID = Type.GetTypeFromCLSID(ClsIds.TbcxcvejSM);
                obj = Activator.CreateInstance(typeFromCLSID);
                icaptureGraphBuilder22 = (ICaptureGraphBuilder2)obj;
                typeFromCLSID = Type.GetTypeFromCLSID(ClsIds.yxAxNumpt1);
                obj2 = Activator.CreateInstance(typeFromCLSID);
                ifilterGraph = (IFilterGraph2)obj2;
                icaptureGraphBuilder22.SetFiltergraph((IGraphBuilder)ifilterGraph);
                var dp = DeviceInfo.IyWjdyD9e(path);
                obj3 = dp;
                sourceFilter = (IBaseFilter)obj3;
                typeFromCLSID = Type.GetTypeFromCLSID(ClsIds.BTMxoWSGTN);
                obj4 = Activator.CreateInstance(typeFromCLSID);
                sampleGrabber = (ISampleGrabber)obj4;
                grabberBase = (IBaseFilter)obj4;
                // The filter names come from embedded resources. AddFilter only uses them as
                // labels inside the graph.
                ifilterGraph.AddFilter(sourceFilter, ResourceCipher.ReadEmbeddedString(1336));
                ifilterGraph.AddFilter(grabberBase, ResourceCipher.ReadEmbeddedString(1352));
                MediaTypeInfo mediaType = new MediaTypeInfo
                {
                    OW1TnNMhS = PinDirection.mIxxBiyLjV,
                    gT5NaypIV = GetFirstMediaSubType(deviceIndex)
                };
                var ret = sampleGrabber.SetMediaType(mediaType);
                // When the grabber rejects the type, or the pin has no stream config, nothing is
                // run and the method falls through to Normal.
                if (ret == 0)
                {
                    sampleGrabber.SetBufferSamples(false);
                    sampleGrabber.SetOneShot(false);
                    object comObjectEx;
                    icaptureGraphBuilder22.FindInterface(PinCategories.febddW6hE6, PinDirection.mIxxBiyLjV, sourceFilter, typeof(IAMStreamConfig).GUID, out comObjectEx);
                    if (comObjectEx != null)
                    {
                        IAMStreamConfig iamstreamConfig = (IAMStreamConfig)comObjectEx;
                        int num;
                        int num2;
                        int capabilities = iamstreamConfig.GetNumberOfCapabilities(out num, out num2);
                        if (capabilities == 0 && num > 0)
                        {
                            CapsBuffer capsBuffer = new CapsBuffer();
                            // Uses capability 0 only. The header is read and written back
                            // unchanged before SetFormat applies that first format.
                            int streamCaps = iamstreamConfig.GetStreamCaps(0, out mediaType, capsBuffer);
                            VideoStreamCaps videoInfoHeader = (VideoStreamCaps)Marshal.PtrToStructure(mediaType.h1uxsrnU9H, typeof(VideoStreamCaps));
                            Marshal.StructureToPtr(videoInfoHeader, mediaType.h1uxsrnU9H, false);
                            int format = iamstreamConfig.SetFormat(mediaType);
                            icaptureGraphBuilder22.RenderStream(PinCategories.febddW6hE6, PinDirection.mIxxBiyLjV, sourceFilter, null, grabberBase);
                            int connectedMediaType = sampleGrabber.GetConnectedMediaType(mediaType);
                            // The media type owns unmanaged format memory, so it is disposed
                            // before the graph runs.
                            mediaType.Dispose();
                            imediaControl2 = (IMediaControl)obj2;
                            int num3 = imediaControl2.Run();
                            // Any non-zero HRESULT from Run is reported as InUsing. A device held
                            // by another process typically fails at this step.
                            if (num3 != 0)
                            {
                                return DeviceState.InUsing;
                            }
                            // Stops the graph again, so the probe leaves the camera idle.
                            imediaControl2.StopWhenReady();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors anywhere in graph building count as Invalid, not InUsing.
                return DeviceState.Invalid;
            }
            finally
            {
                icaptureGraphBuilder22 = null;
                ifilterGraph = null;
                sourceFilter = null;
                grabberBase = null;
                sampleGrabber = null;
                imediaControl2 = null;

                // Releasing the graph, source filter, grabber and builder frees the device even
                // after an early return. The interface variables above alias these same objects
                // and are only cleared, not released.
                if (obj2 != null)
                {
                    Marshal.ReleaseComObject(obj2);
                    obj2 = null;
                }
                if (obj3 != null)
                {
                    Marshal.ReleaseComObject(obj3);
                    obj3 = null;
                }
                if (obj4 != null)
                {
                    Marshal.ReleaseComObject(obj4);
                    obj4 = null;
                }
                if (obj != null)
                {
                    Marshal.ReleaseComObject(obj);
                    obj = null;
                }
            }
            return DeviceState.Normal;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Guid GetFirstMediaSubType(int deviceIndex)
        {
            // The loop body runs at most once. It returns the first capability's subtype, or
            // Guid.Empty if there are none.
            while (true)
            {
                var list = GetCapabilities(deviceIndex);
                if (list.Count == 0)
                {
                    break;
                }
                var s = list[0].MediaSubType;
                return s;
            }
            return Guid.Empty;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsKnownSubType(Guid subType)
        {
            return
                subType == GuidNameResolver.SessionIdGuid || 
                subType == GuidNameResolver.LegacyIdGuid ||
                subType == GuidNameResolver.DeviceIdGuid || 
                subType == GuidNameResolver.EndpointIdGuid || 
                subType == GuidNameResolver.InterfaceIdGuid ||
                subType == GuidNameResolver.ModernIdGuid || 
                subType == GuidNameResolver.StreamIdGuid || 
                subType == GuidNameResolver.PropertyIdGuid || 
                subType == GuidNameResolver.ContextIdGuid; 
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Guid FindMatchingSubType(int deviceIndex, Size size, int frameRate)
        {
            // Order of preference: EndpointIdGuid, then SessionIdGuid, ContextIdGuid and
            // LegacyIdGuid. Guid.Empty means none supports both the size and the frame rate.
            if (!HasMatchingCapability(deviceIndex, GuidNameResolver.EndpointIdGuid, size, frameRate)) 
            {
                if (HasMatchingCapability(deviceIndex, GuidNameResolver.SessionIdGuid, size, frameRate))
                {
                    return GuidNameResolver.SessionIdGuid;
                }
                else if (HasMatchingCapability(deviceIndex, GuidNameResolver.ContextIdGuid, size, frameRate))
                {
                    return GuidNameResolver.ContextIdGuid;
                }
                else if (HasMatchingCapability(deviceIndex, GuidNameResolver.LegacyIdGuid, size, frameRate))
                {
                    return GuidNameResolver.LegacyIdGuid;
                }
                else 
                {
                    return Guid.Empty;
                }
            }
            return GuidNameResolver.EndpointIdGuid;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasMatchingCapability(int deviceIndex, Guid subType, Size size, int frameRate)
        {
            while (true)
            {
                List<CameraCapability> list = GetCapabilities(deviceIndex);
                foreach (CameraCapability cameraCapability in list)
                {
                    if (cameraCapability.MediaSubType == subType)
                    {
                        if (!cameraCapability.VideoSize.Equals(size))
                        {
                            continue;
                        }
                        // The requested rate is a minimum, so a 30 fps capability satisfies a
                        // request for 15.
                        if (cameraCapability.MaxFrameRate >= frameRate)
                        {
                            return true;
                        }
                    }
                }
                break;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int FindAvailableDevice()
        {
            int cnt = GetDeviceCount();
            if(cnt == 0)
            {
                return -1;
            }
            // Only Invalid is skipped. An index inside the count cannot be NotExist, and a busy
            // camera is not detected here. The result is the lowest index that passes, or -1.
            for (int j = 0; j < cnt; j++)
            {
                var state = GetDeviceState(j);
                if (state == DeviceState.Invalid)
                {
                    continue;
                }
                return j;
            }
            return -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Size GetClosestSize(int deviceIndex, int targetSum)
        {
            List<CameraCapability> list = GetCapabilities(deviceIndex);
            List<Size> sizes = new List<Size>();
            foreach (Size value in standardSizes)
            {
                // Only the standard sizes the device reports are candidates. Other resolutions it
                // supports are ignored.
                CameraCapability cameraCapability = list.Find((CameraCapability x) => x.VideoSize.Width == value.Width && x.VideoSize.Height == value.Height);
                if (cameraCapability != null)
                {
                    sizes.Add(value);
                }
            }
            if (sizes.Count == 0)
            {
                // With no standard size reported, 640x480 is returned even if the device does not
                // list it.
                return new Size(640, 480);
            }
            if (sizes.Count == 1 || sizes[0].Width + sizes[0].Height == targetSum)
            {
                return sizes[0];
            }
            int num = Math.Abs(sizes[0].Width + sizes[0].Height - targetSum);
            Size result = sizes[0];
            for (int i = 1; i < sizes.Count; i++)
            {
                int num2 = Math.Abs(sizes[i].Width + sizes[i].Height - targetSum);
                if (num2 == 0)
                {
                    return sizes[i];
                }
                // Ties keep the earlier, smaller size. With 640x480 (1120) and 1280x720 (2000) and
                // target 1560, both are 440 away, so 640x480 wins.
                if (num2 >= num)
                {
                    continue;
                }
                num = num2;
                result = sizes[i];
            }
            return result;
        }
    }
}
