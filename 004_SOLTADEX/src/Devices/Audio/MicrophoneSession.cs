using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using ESBasic.Collections;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Passive.Audio;
using Audio.Capture;
using Conferencing.Client;

namespace Devices.Audio
{
	class MicrophoneSession : DeviceFramework.IMultimediaDeviceSession, IDisposable
	{

		private  AudioSessionManager captureManager;

		private  string ownerId;

		private  MeetingClient meetingClient;

		private  SortedArray<string, DateTime> guestTable;

		private  List<string> guestList;

		private  string groupId;

		public event CbGeneric<SOLTADEX.MultimediaDeviceType, int, string> DeviceErrorOccurred;

		/// <summary>
		/// The local user's microphone: the engine's encoded packages go to the guests that
		/// connect. Open must follow before guests are added.
		/// </summary>
		public MicrophoneSession(string ownerId, MeetingClient meetingClient, AudioSessionManager captureManager)
		{
			this.ownerId = ownerId;
			this.meetingClient = meetingClient;
			this.captureManager = captureManager;
			guestTable = new SortedArray<string, DateTime>();
			guestList = new List<string>();
			captureManager.Session().AddEncodedAudioReadyHandler(new CbGeneric<byte[]>(OnAudioCaptured));
		}

		public  SOLTADEX.MultimediaDeviceType MultimediaDeviceType
		{
			get { return SOLTADEX.MultimediaDeviceType.Microphone; }
		}

		public  bool IsStreaming()
		{
			return false;
		}

		public  bool IsOpened()
		{
			return captureManager.Session().IsDeviceFaultExpired();
		}

		public  bool OutputAudio
		{
			get { return captureManager.Session().OutputAudio; }
			set
			{
				// Unchanged values return early, so no redundant notification is broadcast.
				if (value == captureManager.Session().OutputAudio)
				{
					return;
				}
				captureManager.Session().OutputAudio = value;
				// The payload is the new bool as bytes; the last flag says whether the owner is a
				// guest.
				meetingClient.BroadcastNotify(groupId, MultimediaDeviceType, 0, System.BitConverter.GetBytes(captureManager.Session().OutputAudio), guestTable.ContainsKey(ownerId));
			}
		}

		/// <summary>
		/// Must run before AddGuest or RemoveGuest, which use groupId for membership changes.
		/// </summary>
		public  void Open()
		{
			groupId = DeviceUtilities.SessionLookup.FormatDeviceMessage(ownerId, MultimediaDeviceType);
			meetingClient.GetBroadcastChannel().CreateGroup(groupId);
			meetingClient.GetBroadcastChannel().JoinGroup(groupId);
		}

		/// <summary>
		/// Routes one captured frame to the current guests; null frames and an empty guest list
		/// send nothing.
		/// </summary>
		private void OnAudioCaptured(byte[] content)
		{
			if (content == null)
			{
				return;
			}
			// Reads the list once so every count and index check below sees the same guests.
			List<string> receiver = guestList;
			if (receiver.Count == 0)
			{
				return;
			}
			bool containsOwner = receiver.Contains(ownerId);
			// With a single guest the frame goes straight to that guest, even if it is the owner.
			if (receiver.Count == 1)
			{
				meetingClient.SendAudioFrame(receiver[0], content);
				return;
			}
			// Two guests including the owner get two direct sends instead of a group broadcast.
			if (receiver.Count == 2 && containsOwner)
			{
				meetingClient.SendAudioFrame(receiver[0], content);
				meetingClient.SendAudioFrame(receiver[1], content);
				return;
			}
			// Otherwise the frame is broadcast to the group, and the owner also gets a direct copy
			// when listed.
			meetingClient.BroadcastAudioFrame(groupId, content);
			if (containsOwner)
			{
				meetingClient.SendAudioFrame(ownerId, content);
			}
		}

		public  List<string> GetGuests()
		{
			return guestList;
		}

		public  bool IsSelfJoined()
		{
			return guestTable.ContainsKey(meetingClient.GetLocalUserId());
		}

		public  void AddGuest(string guestID)
		{
			try
			{
				guestTable.AddSafely(guestID, DateTime.Now);
				// The list is rebuilt after every change to the table so it matches the table's
				// keys.
				guestList = guestTable.GetAllKeyList();
				meetingClient.GetBroadcastChannel().AddMember(groupId, guestID);
				captureManager.SetTargetLevel(guestList.Count);
			}
			catch (Exception ex)
			{
				// Listeners are told about the failure, and then the exception is still rethrown
				// to the caller.
				if (DeviceErrorOccurred != null)
				{
					DeviceErrorOccurred(MultimediaDeviceType, captureManager.Session().MicrophoneDeviceIndex, "更新嘉宾队列出现错误：" + ex.Message);
				}
				throw;
			}
		}

		public  bool HasGuest(string guestID)
		{
			return guestTable.ContainsKey(guestID);
		}

		public  void RemoveGuest(string guestID)
		{
			guestTable.RemoveByKey(guestID);
			guestList = guestTable.GetAllKeyList();
			captureManager.SetTargetLevel(guestList.Count);
			meetingClient.GetBroadcastChannel().RemoveMember(groupId, guestID);
		}

		public  void HandleData(string sender, int devceIndex, byte[] contract)
		{
			// Index 0 is ignored, index 2 carries the output flag in its first byte, and other
			// indices do nothing.
			if (devceIndex == 0)
			{
				return;
			}
			if (devceIndex == 2)
			{
				bool flag2 = BitConverter.ToBoolean(contract, 0);
				OutputAudio = flag2;
			}
		}

		public  byte[] ReceiveData(string sender, int deviceIndex, byte[] contract)
		{
			// Only index 1 gets a reply; every other index returns null.
			if (deviceIndex == 1)
			{
				MicResponseContract micResponseContract = new MicResponseContract(OutputAudio);
				return PropertySerialization.Serializer.GetInstance().Serialize<MicResponseContract>(micResponseContract);
			}
			return null;
		}

		public  void OnSessionIdle()
		{
		}

		public  void Close()
		{
			guestTable.Clear();
			// Clears in place, so a list returned earlier by GetGuests empties too.
			guestList.Clear();
			captureManager.SetTargetLevel(0);
		}

		public  SOLTADEX.Contracts.ConnectResponseContract RequestConnection(string clientID)
		{
			SOLTADEX.Contracts.ConnectResponseContract result = new SOLTADEX.Contracts.ConnectResponseContract
			{
				Result = ConnectResult.Succeed,
				Output = OutputAudio,
				MachineType = SOLTADEX.Passive.Video.MachineType.DotNET
			};
			return result;
		}

		public  void Dispose()
		{
			// With no processor there is no handler to remove and nothing to dispose.
			if (captureManager.Session() == null)
			{
				return;
			}
			captureManager.Session().RemoveEncodedAudioReadyHandler(new CbGeneric<byte[]>(OnAudioCaptured));
			captureManager.Session().Dispose();
		}
	}
}
