using Abstractions;

namespace InformationHandling
{
	/// <summary>
	/// The one connection host the engine takes, over several application handlers: each information or
	/// query goes to the first handler whose CanHandle claims its type; a type nobody claims is dropped
	/// (a query gets no reply).
	/// </summary>
	internal class CompositeConnectionHost : IConnectionHost
	{
		private IConnectionHost[] handlers;

		public CompositeConnectionHost(params IConnectionHost[] handlers)
		{
			this.handlers = handlers;
		}

		private IConnectionHost GetHandler(int informationType)
		{
			foreach (IConnectionHost handler in this.handlers)
			{
				IRequestHandler requestHandler = handler as IRequestHandler;
				if (requestHandler != null && requestHandler.CanHandle(informationType))
				{
					return handler;
				}
			}
			return null;
		}

		public void HandleInformation(string sourceID, int informationType, byte[] info)
		{
			IConnectionHost handler = this.GetHandler(informationType);
			if (handler != null)
			{
				handler.HandleInformation(sourceID, informationType, info);
			}
		}

		public byte[] HandleQuery(string sourceID, int informationType, byte[] info)
		{
			IConnectionHost handler = this.GetHandler(informationType);
			return handler == null ? null : handler.HandleQuery(sourceID, informationType, info);
		}
	}
}
