/*
 * Once a second, sends ForceIFrameNotify to every name held in two registries: one filled by
 * camera registrations and one by desktop registrations, each with its own four-byte payload.
 * RegisterDevice fills the registries, DoDetect is the periodic pass over them, and Dispose stops
 * the cycle and clears both.
 */
using System;
using ESBasic.Threading.Engines;
using ESBasic.Loggers;
using SOLTADEX;
using SOLTADEX.Contracts;
using App.Names;
using Localization;

namespace Media.Devices
{
    /// <summary>
    /// 定时向登记的房间发送强制关键帧通知。
    /// </summary>
    class DeviceDetectionEngine : BaseCycleEngine, IDisposable
    {
        private NameRegistry cameraRegistry;

        private NameRegistry desktopRegistry;

        private ChatHost chatHost;

        private SOLTADEXInfoTypes typeInfo;

        private IAgileLogger logger;

        /// <summary>
        /// Starts at once: every second the owners whose frames were dropped are asked for a key frame.
        /// </summary>
        public DeviceDetectionEngine(ChatHost chatHost, SOLTADEXInfoTypes typeInfo, IAgileLogger logger)
        {
            this.cameraRegistry = new NameRegistry();
            this.desktopRegistry = new NameRegistry();
            this.chatHost = chatHost;
            this.typeInfo = typeInfo;
            this.logger = logger;
            // The period is set before Start, so the first cycle already uses it.
            base.DetectSpanInSecs = 1;
            base.Start();
        }

        
        protected override bool DoDetect()
        {
            try
            {
                string[] roomIdTable = this.cameraRegistry.GetNames();

                if (roomIdTable != null)
                {
                    // Camera rooms get the four-byte encoding of 0; desktop rooms get the encoding
                    // of 2 below.
                    byte[] vessel = BitConverter.GetBytes(0);
                    foreach (string roomId in roomIdTable)
                    {                        
                        this.chatHost.GetProtocolHandler().Send(roomId, typeInfo.ForceIFrameNotify, vessel);
                    }
                }

                roomIdTable = this.desktopRegistry.GetNames();
                if (roomIdTable != null)
                {
                    byte[] vessel = BitConverter.GetBytes(2);
                    foreach (string roomId in roomIdTable)
                    {
                        this.chatHost.GetProtocolHandler().Send(roomId, typeInfo.ForceIFrameNotify, vessel);
                    }
                }
            }
            catch (Exception ee)
            {
                // A failure while sending is logged at High level and the remaining sends of this
                // pass are skipped, while the pass itself still returns true.
                this.logger.Log(ee, ResourceCipher.ReadEmbeddedString(20158), ErrorLevel.High); 
            }
            
            return true;
        }       

        public void RegisterDevice(SOLTADEX.MultimediaDeviceType type, string destRoomID, string originatorMediaID)
        {
            // A type that is neither Camera nor Desktop is not recorded.
            if (type == MultimediaDeviceType.Camera)
            {
                this.cameraRegistry.AddName(destRoomID, originatorMediaID);
            }
            if (type == MultimediaDeviceType.Desktop)
            {
                this.desktopRegistry.AddName(destRoomID, originatorMediaID);
            }
        }

        public void Dispose()
        {
            // The cycle is stopped before the registries are reset.
            base.Stop();
            this.cameraRegistry.Reset();
            this.desktopRegistry.Reset();
        }
    }
}
