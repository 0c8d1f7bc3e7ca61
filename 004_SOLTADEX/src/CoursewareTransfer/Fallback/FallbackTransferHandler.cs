/*
 * Receives notices that a requested courseware file does not exist and raises FileNameReceived
 * with the file name decoded as UTF-8. It answers no queries and returns null for every query
 * type.
 */
using Abstractions;
using ESBasic;
using SOLTADEX.CoursewareTransfer;
using InformationHandling;
using System;
using System.Text;

namespace CoursewareTransfer.Fallback
{
	internal class FallbackTransferHandler : IRequestHandler, IConnectionHost
	{
		public CoursewareTransferTypes TransferTypes
		{
			get
			{
				return this.transferTypes;
			}
			set
			{
				this.transferTypes = value;
			}
		}

		public event CbGeneric<string> FileNameReceived;

		public bool CanHandle(int messageType)
		{
			return this.transferTypes.Contains(messageType);
		}

		public void HandleInformation(string sourceUserID, int informationType, byte[] info)
		{
			// Information of any other type listed in TransferTypes is ignored here, even though
			// CanHandle accepts it.
			if (informationType != this.transferTypes.FileNotExistNotify)
			{
				return;
			}
			string obj = Encoding.UTF8.GetString(info);
			if (this.FileNameReceived != null)
			{
				this.FileNameReceived(obj);
			}
		}

		public byte[] HandleQuery(string sourceUserID, int queryType, byte[] query)
		{
			return null;
		}

		private CoursewareTransferTypes transferTypes;
	}
}
