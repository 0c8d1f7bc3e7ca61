using System;
using ESBasic.Loggers;
using EventFilters;
using SOLTADEX.Communication.Basic;

namespace MessageDispatch
{
	/// <summary>
	/// The engine's dispatcher: each message goes down the pipeline; a
	/// handler's failure is logged and the message gets no reply.
	/// </summary>
	internal class ChainedDispatcher : IMessageDispatcher
	{
		private ProcessorPipeline pipeline;
		private EventFilter eventFilter;
		private IAgileLogger logger = new EmptyAgileLogger();

		public ChainedDispatcher(ProcessorPipeline pipeline, EventFilter eventFilter)
		{
			this.pipeline = pipeline;
			this.eventFilter = eventFilter;
		}

		public void SetLogger(IAgileLogger logger)
		{
			if (logger != null)
			{
				this.logger = logger;
			}
		}

		public ProcessorPipeline GetNextHandler()
		{
			return this.pipeline;
		}

		public Message DispatchMessage(Message message)
		{
			try
			{
				return this.pipeline.Process(message);
			}
			catch (Exception ex)
			{
				this.logger.Log(ex, "ChainedDispatcher.DispatchMessage", ErrorLevel.Standard);
				return null;
			}
		}
	}
}
