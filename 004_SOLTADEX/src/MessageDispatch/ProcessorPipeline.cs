using System;
using System.IO;
using ItemProviders;
using SOLTADEX.Communication.Basic;

namespace MessageDispatch
{
	/// <summary>
	/// Hands a message to the handler the resolver finds for its type and returns that handler's
	/// reply. A type no handler claims is dropped, or reported as an error when the pipeline is strict.
	/// </summary>
	internal class ProcessorPipeline
	{
		private IItemProvider resolver;
		private bool strict;

		public ProcessorPipeline(IItemProvider resolver, bool strict)
		{
			this.resolver = resolver;
			this.strict = strict;
		}

		public Message Process(Message message)
		{
			IMessageHandler handler = this.resolver.GetItemAt(message.Header.MessageType);
			if (handler == null)
			{
				if (this.strict)
				{
					throw new InvalidOperationException(string.Format("No handler for message type {0} from {1}.", message.Header.MessageType, message.Header.UserID));
				}
				return null;
			}
			return handler.ProcessMessage(message);
		}

		/// <summary>
		/// When the handlers' code was built: the write time of the assembly they are in.
		/// </summary>
		public DateTime GetBuildDate()
		{
			return File.GetLastWriteTime(typeof(ProcessorPipeline).Assembly.Location);
		}
	}
}
