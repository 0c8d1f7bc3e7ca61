using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
// The other OS's camera listing (CameraCapture.CameraManager, DirectShow) builds only for that OS.
#if WINDOWS
using CameraCapture;
#endif
using Devices;
using MediaFormats;
using SOLTADEX.Linux;
using SOLTADEX.Passive;
using CameraCapture;

namespace SOLTADEX.Tools
{
    /// <summary>
    /// Static helpers that use the device scanner and capacity reader on Linux, and CameraFormats
    /// elsewhere.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Candidate sizes for matching, listed smallest first; this order decides ties in
        /// MatchCameraVideoSize2.
        /// </summary>
        private static List<Size> sizeArray = new List<Size>
        {
            new Size(320, 240),
            new Size(640, 480),
            new Size(1280, 720),
            new Size(1920, 1080),
            new Size(2560, 1440)
        };
        public static int GetCameraCount()
        {
            // The loop body always returns on its first pass, so this acts as a single platform
            // check.
            while (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<CameraInformation> cameraList = DeviceScanner.ScanVideoDevices();
                return cameraList.Count;
            }
#if WINDOWS
            return CameraManager.GetDeviceCount();
#else
            throw new PlatformNotSupportedException();
#endif
        }

        public static DeviceState GetCameraState(int cameraDeviceIndex)
        {
            while (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux every index is reported Normal without probing the device.
                return DeviceState.Normal;
            }
#if WINDOWS
            return CameraManager.CheckDeviceState(cameraDeviceIndex);
#else
            throw new PlatformNotSupportedException();
#endif
        }

        public static int GetFirstValidCamera()
        {
            while (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<CameraInformation> cameraList = DeviceScanner.ScanVideoDevices();
                if (cameraList.Count == 0)
                {
                    // -1 means no camera; otherwise the result is the first scanned device's own
                    // Index, which need not be 0.
                    return -1;
                }
                return cameraList[0].Index;
            }
#if WINDOWS
            return CameraManager.FindAvailableDevice();
#else
            throw new PlatformNotSupportedException();
#endif
        }

        public static bool Support(int cameraDeviceIndex, Size videoSize, out int fps)
        {
            while (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                fps = 0;
                // Room for 400 entries; length goes in as that capacity and comes back as the
                // number filled.
                CameraCapacity[] array = new CameraCapacity[400];
                int length = array.Length;
                bool flag = CameraCapacityReader.GetCameraCapacity(cameraDeviceIndex, array, ref length) && length != 0;
                if (flag)
                {
                    for (int i = 0; i < length; i++)
                    {
                        // Entries with image type -1 are skipped, and the first match's fps is
                        // returned, not the highest one listed.
                        if ((array[i].Width == videoSize.Width) && (array[i].Height == videoSize.Height) && (array[i].CameraImageType != -1))
                        {
                            fps = array[i].Fps;
                            return true;
                        }
                    }
                }
                return false;
            }
#if WINDOWS
            return CameraManager.TryGetMaxFrameRate(cameraDeviceIndex, videoSize, out fps);
#else
            throw new PlatformNotSupportedException();
#endif
        }

        public static List<CameraCapability> GetCameraCapability(int cameraDeviceIndex)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<CameraCapability> list = new List<CameraCapability>();
                var capacities = new CameraCapacity[400];
                int length = capacities.Length;
                // A failed read and an empty read both give an empty list.
                if (!CameraCapacityReader.GetCameraCapacity(cameraDeviceIndex, capacities, ref length) || length == 0)
                {
                    return list;
                }
                for (int i = 0; i < length; i++)
                {
                    CameraCapacity capacity = capacities[i];
                    var item = new CameraCapability(new Size(capacity.Width, capacity.Height), capacity.Fps, ImageTypeConverter.ToImageType((CameraImageType)capacity.CameraImageType));
                    list.Add(item);
                }
                return list;
            }
#if WINDOWS
            return CameraManager.GetCapabilities(cameraDeviceIndex);
#else
            throw new PlatformNotSupportedException();
#endif
        }

        public static List<CameraInformation> GetCameras()
        {
            List<CameraInformation> result = new List<CameraInformation>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<CameraInformation> cameraList = DeviceScanner.ScanVideoDevices();
                for (int i = 0; i < cameraList.Count; i++)
                {
                    var list = GetCameraCapability(cameraList[i].Index);
                    // The description is always empty on Linux, and each device's capabilities are
                    // read separately.
                    var item = new CameraInformation(cameraList[i].Index, cameraList[i].Name, "", list);
                    result.Add(item);
                }
                return result;
            }
#if WINDOWS
            return CameraManager.GetCameras();
#else
            throw new PlatformNotSupportedException();
#endif
        }

        /// <summary>
        /// 匹配最合适的视频尺寸
        /// </summary>
        public static Size MatchCameraVideoSize2(int cameraIndex, int targetSizeSum)
        {
            Size res = new Size();
            // Closeness is the absolute difference between width + height and the target, over
            // sizes in sizeArray the camera lists. Target 1500 picks 640x480 (diff 380) over
            // 1280x720 (diff 500).
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<CameraCapability> listCap = Camera.GetCameraCapability(cameraIndex);
                List<Size> tmpList = new List<Size>();
                foreach(Size s in sizeArray)
                {
                    if (listCap.Find(delegate (CameraCapability cap) { return cap.VideoSize.Width == s.Width && cap.VideoSize.Height == s.Height; }) != null)
                    {
                        tmpList.Add(s);
                    }
                }
                if(tmpList.Count == 0)
                {
                    // With no size from sizeArray supported, 640x480 is returned regardless of
                    // what the camera lists.
                    return new Size(640, 480);
                }
                if(tmpList.Count == 1)
                {
                    return tmpList[0];
                } else if(tmpList.Count > 1)
                {
                    if(tmpList[0].Width + tmpList[0].Height == targetSizeSum)
                    {
                        return tmpList[0];
                    }
                    res = tmpList[0];
                    int minDiff = Math.Abs(res.Width + res.Height - targetSizeSum);
                    // Strict less-than keeps the earlier, smaller size on a tie: target 1560 is
                    // 440 from both 640x480 and 1280x720, so 640x480 wins.
                    for(int i=1; i < tmpList.Count; i++)
                    {
                        int diff = Math.Abs(tmpList[i].Width + tmpList[i].Height - targetSizeSum);
                        if(diff == 0)
                        {
                            return tmpList[i];
                        } else if(diff < minDiff)
                        {
                            minDiff = diff;
                            res = tmpList[i];
                        }
                    }
                    return res;
                }
            }
#if WINDOWS
            return CameraManager.GetClosestSize(cameraIndex, targetSizeSum);
#else
            throw new PlatformNotSupportedException();
#endif
        }
    }
}
