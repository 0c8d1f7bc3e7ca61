using System.Collections.Generic;
using System.Drawing;
using ClientSessions;
using ESBasic.Collections;
using ESBasic.ObjectManagement.Managers;
using InformationHandling;
using Media.Devices;
using PropertySerialization;
using SOLTADEX;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Server;
using SOLTADEX.Server.ExDeviceInput;

namespace App.Devices
{
	/// <summary>
	/// Brings the external capture devices of a gateway in as media owners: clients connect to a device's
	/// camera or microphone like to a user's; capture starts on the first subscriber and stops after the
	/// last, frames go to every subscriber, and subscribers are told when a device goes.
	/// </summary>
	internal class MediaDeviceHub : IContentProcessor, IUserOnlineService
	{
		private SOLTADEXInfoTypes infoTypes;
		private ICaptureDeviceGateway gateway;
		private IMediaEngine contactsController;
		private MediaSender mediaSender;
		private ObjectManager<string, ClientSession> sessionManager = new ObjectManager<string, ClientSession>();

		public MediaDeviceHub(SOLTADEXInfoTypes infoTypes, IUserManager userManager, ICaptureDeviceGateway gateway, IMediaEngine contactsController, MediaSender mediaSender)
		{
			this.infoTypes = infoTypes;
			this.gateway = gateway;
			this.contactsController = contactsController;
			this.mediaSender = mediaSender;
			userManager.SomeOneDisconnected += (userData, reason) => this.Unsubscribe(userData.UserID, null, null);
			gateway.DeviceLogin += this.AddSession;
			gateway.DeviceLogout += this.RemoveSession;
			gateway.CameraDataReceived += this.SendVideoFrame;
			gateway.MicDataReceived += this.SendAudioFrames;
		}

		private void AddSession(string deviceID, DeviceParas deviceParas)
		{
			ClientSession session = new ClientSession();
			session.SetDeviceParams(deviceParas);
			this.sessionManager.Add(deviceID, session);
		}

		private void RemoveSession(string deviceID)
		{
			ClientSession session = this.sessionManager.Get(deviceID);
			if (session == null)
			{
				return;
			}
			SortedArray<string> subscribers = new SortedArray<string>(session.GetCameraSubscribers().GetAll());
			subscribers.Add(session.GetMicSubscribers().GetAll());
			foreach (string subscriber in subscribers.GetAll())
			{
				this.contactsController?.NotifyContactOffline(subscriber, deviceID);
			}
			this.sessionManager.Remove(deviceID);
		}

		private void SendVideoFrame(string deviceID, int frameIndex, Size videoSize, byte[] frameData)
		{
			ClientSession session = this.sessionManager.Get(deviceID);
			if (session == null)
			{
				return;
			}
			VideoFrameContract frame = new VideoFrameContract { MultimediaDeviceType = MultimediaDeviceType.Camera, FrameIndex = (short)frameIndex, VideoQuality = 15, FrameData = frameData };
			byte[] data = Serializer.GetInstance().Serialize(frame);
			foreach (string subscriber in session.GetCameraSubscribers().GetAllReadonly())
			{
				this.mediaSender.SendVideoFrame(MultimediaDeviceType.Camera, deviceID, subscriber, frameIndex == 0, data);
			}
		}

		private void SendAudioFrames(string deviceID, List<byte[]> frames)
		{
			ClientSession session = this.sessionManager.Get(deviceID);
			if (session == null)
			{
				return;
			}
			byte[] data = Serializer.GetInstance().Serialize(new AudioFrameBufferContract(frames));
			foreach (string subscriber in session.GetMicSubscribers().GetAllReadonly())
			{
				this.mediaSender.SendAudioFrame(deviceID, subscriber, data);
			}
		}

		private void Unsubscribe(string subscriberID, string deviceID, MultimediaDeviceType? deviceType)
		{
			List<string> deviceIDs = deviceID != null ? new List<string> { deviceID } : this.sessionManager.GetKeyList();
			foreach (string id in deviceIDs)
			{
				ClientSession session = this.sessionManager.Get(id);
				if (session == null)
				{
					continue;
				}
				if ((deviceType == null || deviceType == MultimediaDeviceType.Camera) && session.GetCameraSubscribers().Contains(subscriberID))
				{
					session.GetCameraSubscribers().Remove(subscriberID);
					if (session.GetCameraSubscribers().Count == 0)
					{
						this.gateway.RequestStopCamera(id);
					}
				}
				if ((deviceType == null || deviceType == MultimediaDeviceType.Microphone) && session.GetMicSubscribers().Contains(subscriberID))
				{
					session.GetMicSubscribers().Remove(subscriberID);
					if (session.GetMicSubscribers().Count == 0)
					{
						this.gateway.RequestStopMic(id);
					}
				}
			}
		}

		/// <summary>
		/// A client leaves a device's camera or microphone (information Disconnect, a DeviceTypeContract).
		/// </summary>
		public void ProcessInformation(string sourceID, string destID, int informationType, byte[] info)
		{
			if (destID == null || informationType != this.infoTypes.Disconnect)
			{
				return;
			}
			lock (this.sessionManager)
			{
				DeviceTypeContract contract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(info, 0);
				this.Unsubscribe(sourceID, destID, contract.MultimediaDeviceType);
			}
		}

		/// <summary>
		/// A client connects to a device's camera or microphone (query Connect, a DeviceTypeContract); the
		/// first subscriber starts the capture. A device the hub does not hold gets no answer.
		/// </summary>
		public byte[] ProcessQuery(string sourceID, string destID, int informationType, byte[] query)
		{
			if (destID == null || informationType != this.infoTypes.Connect)
			{
				return null;
			}
			lock (this.sessionManager)
			{
				ClientSession session = this.sessionManager.Get(destID);
				if (session == null)
				{
					return null;
				}
				DeviceTypeContract contract = Serializer.GetInstance().Deserialize<DeviceTypeContract>(query, 0);
				ConnectResponseContract response = new ConnectResponseContract();
				response.Result = ConnectResult.Succeed;
				if (contract.MultimediaDeviceType == MultimediaDeviceType.Camera)
				{
					response.VideoSize = session.GetDeviceParams().CameraVideoSize;
					session.GetCameraSubscribers().Add(sourceID);
					if (session.GetCameraSubscribers().Count == 1)
					{
						this.gateway.RequestStartCamera(destID);
					}
				}
				else if (contract.MultimediaDeviceType == MultimediaDeviceType.Microphone)
				{
					session.GetMicSubscribers().Add(sourceID);
					if (session.GetMicSubscribers().Count == 1)
					{
						this.gateway.RequestStartMic(destID);
					}
				}
				return Serializer.GetInstance().Serialize(response);
			}
		}

		/// <summary>
		/// A device counts as online when the gateway takes the invitation or the hub holds it.
		/// </summary>
		public bool IsUserOnline(string userID)
		{
			return this.gateway.Invite(userID) || this.sessionManager.Contains(userID);
		}
	}
}
