/*
 * Collects pending device requests and, on each engine cycle, sends a ForceIFrameNotify message
 * through the sink to every pending remote ID. Camera and desktop requests are held in separate
 * sets. SelectDevice fills the sets, and DoDetect empties them and sends the messages.
 */
using System;
using System.Text;
using SOLTADEX;
using SOLTADEX.Contracts;
using ESBasic.Loggers;
using ESBasic;
using ESBasic.Threading.Engines;

namespace MediaMonitoring
{    
    internal class MediaDeviceMonitor : BaseCycleEngine, IDisposable
    {
        private StringTracking.PendingStringSet cameraDevices;
        private StringTracking.PendingStringSet desktopDevices;
        private jwquhdNga4nhY1lcJiG.ISink sink;
        private SOLTADEXInfoTypes infoTypes;        
        private IAgileLogger logger;

        /// <summary>
        /// Flushes each set once per cycle. Each message carries a 4-byte integer: 0 for camera
        /// requests and 2 for desktop requests. Any exception is logged at high level instead of
        /// thrown, and the method returns true either way.
        /// </summary>
        protected override bool DoDetect()
        {
            try
            {
                string[] cameraRemoteIDs = this.cameraDevices.FlushToArray();
                if (cameraRemoteIDs != null && cameraRemoteIDs.Length > 0)
                {
                    byte[] bb = BitConverter.GetBytes(0);
                    foreach (string remoteID in cameraRemoteIDs)
                    {
                        this.sink.GetProtocolHandler().Send(remoteID, this.infoTypes.ForceIFrameNotify, bb);
                    }
                }

                string[] desktopRemoteIDs = this.desktopDevices.FlushToArray();
                if (desktopRemoteIDs != null && desktopRemoteIDs.Length > 0)
                {
                    byte[] bb = BitConverter.GetBytes(2);
                    foreach (string remoteID in desktopRemoteIDs)
                    {
                        this.sink.GetProtocolHandler().Send(remoteID, this.infoTypes.ForceIFrameNotify, bb);
                    }
                }
            }
            catch(Exception ee)
            {
                this.logger.Log(ee, Resources.ResourceStringDecoder.DecodeResourceString(20158), ErrorLevel.High);
            }
            return true;
        }

        /// <summary>
        /// Device types other than camera and desktop are ignored. AddIfAbsent receives the local
        /// device ID and the chat remote ID.
        /// </summary>
        public void SelectDevice(MultimediaDeviceType multimediaType, string localDeviceID, string chatRemoteID)
        {
            if (multimediaType == MultimediaDeviceType.Camera)
            {
                this.cameraDevices.AddIfAbsent(localDeviceID, chatRemoteID);
            }else if (multimediaType == MultimediaDeviceType.Desktop)
            {
                this.desktopDevices.AddIfAbsent(localDeviceID, chatRemoteID);
            }
        }
                

        /// <summary>
        /// Stops the cycle engine before clearing both sets.
        /// </summary>
        public void Dispose()
        {
            base.Stop();
            this.cameraDevices.ClearAll();
            this.desktopDevices.ClearAll();
        }
    }

}
