/*
 * Reports the available cameras, their capabilities and a best-fit video size. Each public static
 * method checks whether the process runs on Linux. On Linux it lists devices through GpuCatalog
 * and reads capability tables through VideoCapturer; on other platforms it hands the call to
 * CameraManager. Nothing is kept per instance. The only shared state is the static list of
 * candidate sizes used for size matching. On Linux, GetCameras and MatchCameraVideoSize2 both rely
 * on GetCameraCapability.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using SOLTADEX.Linux;
using SOLTADEX.Passive;
using CameraCapture;
using VideoCapture3;
using GuidNames;
using RtL1fEpcvvSr3aoeIPg;
using a1uffFDpqfrcHYtTYGE;

namespace SOLTADEX.Tools
{
    public class Camera
    {
        /// <summary>
        /// Candidate resolutions in ascending order. On Linux, MatchCameraVideoSize2 only considers
        /// these sizes, and their order decides ties.
        /// </summary>
        private static List<Size> VideoSizes;

        static Camera()
        {
            VideoSizes = new List<Size>
            {
                new Size(320,240),
                new Size(640,480),
                new Size(1280,720),
                new Size(1920,1080),
                new Size(2560,1440),
            };
        }

        public static int GetCameraCount()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var devices = GpuCatalog.GetDevices();
                int cameraCount = devices.Count;
                return cameraCount;
            }
            else
            {
                int count = CameraManager.GetDeviceCount();
                return count;
            }
        }

        /// <summary>
        /// On Linux no query is made, so every index reports DeviceState.Normal. The loop body runs
        /// exactly once.
        /// </summary>
        public static DeviceState GetCameraState(int cameraDeviceIndex)
        {
            DeviceState state = DeviceState.Normal;
            while (true)
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    state = CameraManager.GetCameraUsedState(cameraDeviceIndex);
                }
                break;
            }

            return state;
        }

        /// <summary>
        /// On Linux this returns -1 when no device is listed, or the Index of the first listed
        /// device. Elsewhere the value comes unchanged from CameraManager.FindAvailableDevice.
        /// </summary>
        public static int GetFirstValidCamera()
        {
            int index = -1;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var devices = GpuCatalog.GetDevices();
                if (devices.Count == 0) return index;
                index = devices[0].Index;
            }
            else
            {
                index = CameraManager.FindAvailableDevice();
            }
            return index;
        }

        /// <summary>
        /// On Linux the result is true for the first capability entry whose width and height match
        /// exactly and whose CameraImageType is not -1. fps is that entry's Fps, not the highest
        /// rate among matches, and it stays 0 when nothing matches.
        /// </summary>
        public static bool Support(int cameraDeviceIndex, Size videoSize, out int fps)
        {
            bool ret = false;
            while (true)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    fps = 0;
                    // A fixed buffer of 400 entries. capabilityCount enters as the buffer length
                    // and is read afterwards as the number of entries to scan.
                    CameraCapacity[] temps = new CameraCapacity[400];
                    int capabilityCount = temps.Length;
                    if (!VideoCapturer.GetCameraCapacity(cameraDeviceIndex, temps, ref capabilityCount) || capabilityCount == 0)
                    {
                        ret = false;
                        break;
                    }

                    for (int i = 0; i < capabilityCount; i++)
                    {
                        CameraCapacity cd = temps[i];
                        if (cd.Width != videoSize.Width)
                        {
                            continue;
                        }
                        if (cd.Height != videoSize.Height)
                        {
                            continue;
                        }
                        if (cd.CameraImageType == -1)
                        {
                            continue;
                        }
                        fps = cd.Fps;
                        ret = true;
                        break;
                    }
                    break;
                }
                else
                {
                    ret = CameraManager.TryGetMaxFrameRate(cameraDeviceIndex, videoSize, out fps);
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// On Linux each raw entry becomes one CameraCapability with its size, fps and a GUID
        /// derived from its CameraImageType. If the query fails or reports zero entries, the method
        /// returns an empty list instead of null.
        /// </summary>
        public static List<CameraCapability> GetCameraCapability(int cameraDeviceIndex)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var ret = new List<CameraCapability>();
                var temps = new CameraCapacity[400];
                int capabilityCount = temps.Length;
                if (!VideoCapturer.GetCameraCapacity(cameraDeviceIndex, temps, ref capabilityCount) || capabilityCount == 0)
                {
                    return ret;
                }

                for (int i = 0; i < capabilityCount; i++)
                {
                    var cd = temps[i];
                    var TargetSize = new Size(cd.Width, cd.Height);
                    // Entries whose CameraImageType is -1 are not filtered here, unlike in
                    // Support, so they are still converted.
                    var tempCameraCapacity = new CameraCapability(TargetSize, cd.Fps, GuidNameResolver.GuidFromKind((CaptureState)cd.CameraImageType));

                    ret.Add(tempCameraCapacity);
                }

                return ret;
            }
            else
            {
                return CameraManager.GetCapabilities(cameraDeviceIndex);
            }
        }

        /// <summary>
        /// On Linux the capability table of each listed device is queried in turn, and the third
        /// CameraInformation argument is always an empty string.
        /// </summary>
        public static List<CameraInformation> GetCameras()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var ret = new List<CameraInformation>();
                var cameraDevs = GpuCatalog.GetDevices();

                for (int i = 0; i < cameraDevs.Count; i++)
                {
                    var capabilities = GetCameraCapability(cameraDevs[i].Index);
                    ret.Add(new CameraInformation(cameraDevs[i].Index, cameraDevs[i].Name, "", capabilities));
                }
                return ret;
            }
            else
            {
                return CameraManager.GetCameras();
            }
        }


        /// <summary>
        /// Picks the supported size whose width plus height lies closest to targetSizeSum. For
        /// example, with a target of 1200 and supported sizes 640x480 (sum 1120) and 1280x720 (sum
        /// 2000), the differences are 80 and 800, so 640x480 is returned.
        /// </summary>
        public static Size MatchCameraVideoSize2(int cameraIndex, int targetSizeSum)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var capabilities = GetCameraCapability(cameraIndex);
                var sizes = new List<Size>();

                // Keeps only those VideoSizes entries that the camera reports with an exact width
                // and height match, in the order of VideoSizes.
                foreach (var item in VideoSizes)
                {
                    var targetSize = capabilities.Find(it => it.VideoSize.Width == item.Width && it.VideoSize.Height == item.Height);
                    if (targetSize != null)
                    {
                        sizes.Add(item);
                    }
                }
                // Falls back to 640x480 when none of the candidate sizes is supported, including
                // when the capability query fails.
                if (sizes.Count == 0)
                {
                    return new Size(640, 480); ;
                }
                var preferSize = sizes[0];
                var minSubtraction = Math.Abs(sizes[0].Width + sizes[0].Height - targetSizeSum);
                if (sizes.Count != 1)
                {
                    // An exact match ends the search. Otherwise the strict less-than keeps the
                    // earlier, smaller size when two sizes are equally far from the target.
                    for (int i = 1; i < sizes.Count; i++)
                    {
                        var subtraction = Math.Abs(sizes[i].Width + sizes[i].Height - targetSizeSum);
                        if (subtraction == 0)
                        {
                            preferSize = sizes[i];
                            break;
                        }
                        else if (subtraction < minSubtraction)
                        {
                            preferSize = sizes[i];
                            minSubtraction = subtraction;
                        }
                    }
                }
                else
                {
                    // With one supported size, that size is returned whatever its distance from
                    // the target.
                    var minTemp = Math.Abs(sizes[0].Width + sizes[0].Height - targetSizeSum);
                    if (minTemp == 0)
                    {
                        preferSize = sizes[0];
                    }
                }
                return preferSize;
            }
            else
                return CameraManager.GetClosestSize(cameraIndex, targetSizeSum);
        }
    }
}
