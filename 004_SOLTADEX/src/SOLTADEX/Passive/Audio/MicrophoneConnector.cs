using System;
using System.ComponentModel;
using Audio.Capture;
using ESBasic;
using SOLTADEX.Contracts;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// 麦克风连接器。
    /// </summary>
    public class MicrophoneConnector : BaseConnectorComponent, IMultimediaConnector
    {
        /// <summary>
        /// 当接收到目标用户的麦克风的数据时，触发该事件。（解码后的数据PCM，10ms）
        /// </summary>
        [Description("当接收到目标用户的麦克风的数据时，触发该事件。（解码后的数据PCM，10ms）")]
        [Category("SOLTADEX")]
        public event CbGeneric<string, byte[]> AudioDataReceived;

        /// <summary>
        /// 当接收到目标用户的麦克风的数据时，触发该事件。（尚未解码的数据，10ms）
        /// </summary>
        [Description("当接收到目标用户的麦克风的数据时，触发该事件。（尚未解码的数据，10ms）")]
        [Category("SOLTADEX")]
        public event CbGeneric<string, byte[]> AudioDataEncodedReceived;

        /// <summary>
        /// 目标多媒体设备的类型。
        /// </summary>
        [Description("目标多媒体设备的类型。")]
        [Category("SOLTADEX")]
        public override MultimediaDeviceType MultimediaDeviceType
        {
            get { return MultimediaDeviceType.Microphone; }
        }

        /// <summary>
        /// 当Mute属性设置为true时，不会播放接收到的数据，但是，此时需要触发AudioDataReceived事件吗？默认值为false。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("当Mute属性设置为true时，不会播放接收到的数据，但是，此时需要触发AudioDataReceived事件吗？默认值为false。")]
        public bool SpringReceivedEventWhenMute
        {
            get
            {
                return this.springReceivedEventWhenMute;
            }
            set
            {
                this.springReceivedEventWhenMute = value;

                // Re-applies the channel state at once. It has no effect while disconnected.
                this.NotifyOwnerPullOrStop(true);
            }
        }
        private bool springReceivedEventWhenMute = false;

        /// <summary>
        /// 是否静音。
        /// </summary>
        [Description("是否静音。")]
        [Category("SOLTADEX")]
        public bool Mute
        {
            get
            {
                return this.mute;
            }
            set
            {
                this.mute = value;

                if (this.mute)
                {
                    if (null != this.ownerUserId)
                    {
                        // Drops audio already queued for this owner so it does not play after
                        // muting. This is skipped while no owner id is set.
                        AudioSessionManager.Instance().Session().GetAudioMixer().Flush(this.ownerUserId);
                    }
                }

                this.NotifyOwnerPullOrStop(true);
            }
        }
        private bool mute = false;//是否静音

        /// <summary>
        /// Maps the two flags to a channel state: not muted plays, muted with
        /// SpringReceivedEventWhenMute is Silent, and muted without it is Stop. With tryPull true
        /// nothing is sent while disconnected, and OnConnectSucceed passes false so the state is
        /// always pushed on connect.
        /// </summary>
        private void NotifyOwnerPullOrStop(bool tryPull)
        {
            if (tryPull && !this.Connected)
            {
                return;
            }

            if (!this.mute)
            {
                AudioSessionManager.Instance().Session().GetAudioMixer().Subscribe(this.ownerUserId, MediaCommand.ChannelState.Play);
                return;
            }

            if (this.springReceivedEventWhenMute)
            {
                AudioSessionManager.Instance().Session().GetAudioMixer().Subscribe(this.ownerUserId, MediaCommand.ChannelState.Silent);
            }
            else
            {
                AudioSessionManager.Instance().Session().GetAudioMixer().Subscribe(this.ownerUserId, MediaCommand.ChannelState.Stop);
            }
        }

        #region Owner状态（Owner是否输出了音频）
        /// <summary>
        /// Owner是否输出了音频。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("Owner是否输出了音频。")]
        public bool OwnerOutput
        {
            get
            {
                return this.ownerOutput;
            }
        }
        private bool ownerOutput = false;

        #region 计算当前音频参数
        private ulong totalEncodedFrameCount = 0;
        private ulong totalEncodedFrameCountTemp = 0;//每秒钟重置的总帧数
        private ulong bytesLengthLastSecond = 0;
        private void CalculateOnSecond()
        {
            // A null audioParameters makes GetChannelQuality return 0 until the next tick after
            // reconnecting.
            if (!this.Connected)
            {
                this.audioParameters = null;
                return;
            }

            // Frames this second are the total minus the total at the previous tick. For example,
            // 550 now and 500 before gives 50.
            ulong encodedFrameCountSecond = this.totalEncodedFrameCount - this.totalEncodedFrameCountTemp;
            this.totalEncodedFrameCountTemp = this.totalEncodedFrameCount;

            this.audioParameters = new AudioParameters((int)encodedFrameCountSecond, (int)this.bytesLengthLastSecond);
            this.bytesLengthLastSecond = 0;//重置
        }

        private AudioParameters audioParameters = null;
        /// <summary>
        /// 获取Owner实时音频参数,主要是当前的帧率。
        /// </summary>
        public AudioParameters GetRTAudioParameters()
        {
            return this.audioParameters;
        }

        /// <summary>
        /// 根据当前帧率返回通道质量，最大值为10。
        /// </summary>
        /// <returns></returns>
        public override int GetChannelQuality()
        {
            if (this.audioParameters == null)
            {
                return 0;
            }

            // Score is FPS / 5 in integer math, capped at 10. For example, 30 FPS gives 6, 50 FPS
            // or more gives 10, and under 5 FPS gives 0.
            int quality = this.audioParameters.FPS * 20 / 100;
            if (quality > 10)
            {
                quality = 10;
            }

            return quality;
        }
        #endregion



        #region 输出状态正在改变的触发
        [Category("SOLTADEX")]
        [Description("当Owner音频输出控制改变时，触发此事件。")]
        public event CbGeneric<string> OwnerOutputChanged;
        #endregion
        #endregion


        #region 重写父类函数
        protected override void OnConnectSucceed(ConnectResponseContract contract)
        {
            this.NotifyOwnerPullOrStop(false);
            // The output flag from the connect reply must be set before it is handed to the
            // manager below.
            this.ownerOutput = contract.Output;
            this.meetingClient.AddNotifyHandler(this.UnitMultimediaDataReceived);
            this.meetingClient.AddAudioFrameHandler(this.OnEncodedAudioDataReceived);
            this.meetingClient.AddHeartbeatHandler(this.CalculateOnSecond);
            AudioSessionManager.Instance().Session().GetAudioMixer().PageReceived += this.OnUnitAudioDataReceived;
            AudioSessionManager.Instance().Session().GetAudioMixer().SetChannelActive(this.ownerUserId, !this.ownerOutput);
            AudioSessionManager.Instance().SetRunning(true);
        }

        /// <summary>
        /// Decoded audio arrives for every unit, so only this owner's data is passed on.
        /// </summary>
        private void OnUnitAudioDataReceived(string unitID, byte[] data)
        {
            if (unitID != this.OwnerID)
            {
                return;
            }

            if (this.AudioDataReceived != null)
            {
                this.AudioDataReceived(this.ownerUserId, data);
            }
        }

        private void OnEncodedAudioDataReceived(string unitID, byte[] data)
        {
            if (!this.Connected || !this.meetingClient.IsConnectionOpen())
            {
                return;
            }

            if (unitID != this.ownerUserId)
            {
                return;
            }

            // When muted without SpringReceivedEventWhenMute, the packet raises no encoded event
            // and never reaches the microphone manager.
            if (this.mute && !this.springReceivedEventWhenMute)
            {
                return;
            }

            if (this.AudioDataEncodedReceived != null)
            {
                this.AudioDataEncodedReceived(this.ownerUserId, data);
            }

            AudioSessionManager.Instance().Session().GetAudioMixer().QueuePage(unitID, data);
            // Each packet adds EncodedAudioFrameCountInPackage frames, so FPS counts frames, not
            // packets. Packets dropped above are never counted, so a muted channel that raises no
            // events drops toward quality 0.
            this.totalEncodedFrameCount += (ulong)AdvancedOptions.GetInstance().EncodedAudioFrameCountInPackage;
        }

        private void UnitMultimediaDataReceived(string controlID, MultimediaDeviceType multimediaDeviceType, int type, byte[] data)
        {
            if (controlID != this.ownerUserId)
            {
                return;
            }

            if (multimediaDeviceType != this.MultimediaDeviceType)
            {
                return;
            }

            // Only type 0 is handled here. Its first byte is read as the owner's output flag, and
            // the manager is told before the event is raised.
            if (type == 0)
            {
                this.ownerOutput = BitConverter.ToBoolean(data, 0);
                AudioSessionManager.Instance().Session().GetAudioMixer().SetChannelActive(this.ownerUserId, !this.ownerOutput);
                if (this.OwnerOutputChanged != null)
                {
                    this.OwnerOutputChanged(this.ownerUserId);
                }
            }
        }

        protected override void OnDisconnect()
        {
            // Reset so OwnerOutput reads false while disconnected.
            this.ownerOutput = false;
            this.meetingClient.RemoveNotifyHandler(this.UnitMultimediaDataReceived);
            this.meetingClient.RemoveAudioFrameHandler(this.OnEncodedAudioDataReceived);
            this.meetingClient.RemoveHeartbeatHandler(this.CalculateOnSecond);
            // The session handlers are already detached above, so they are removed even when no
            // audio session manager is left.
            if (AudioSessionManager.Instance() == null)
            {
                return;
            }
            AudioSessionManager.Instance().Session().GetAudioMixer().RemoveChannel(this.ownerUserId);
            AudioSessionManager.Instance().Session().GetAudioMixer().PageReceived -= this.OnUnitAudioDataReceived;
            AudioSessionManager.Instance().SetRunning(false);
        }
        #endregion


        #region 私有函数
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 切断持有关系，以让GC回收。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && null != components)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }

        #endregion

        public void ChangeOwnerOutput(bool output)
        {
            // Sent as command type 2 with a one-byte boolean payload. OwnerOutput changes here
            // only when a type 0 message comes back.
            this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, 2, BitConverter.GetBytes(output));
        }
        public int GetPercentOfFrameLatestSecond()
        {
            return AudioSessionManager.Instance().Session().GetAudioMixer().GetLevel(this.ownerUserId);
        }
    }
}
