/*
 * Adapts a channel base class to a message forwarder. Each dispatch override passes the channel
 * name and the message to the forwarder, and any exception becomes a high-level log entry instead
 * of escaping. The forwarder, logger and channel name come in through setters and are read on
 * every call, so they have to be assigned before traffic flows.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;
using ESBasic.Loggers;
namespace ChannelMessaging
{
	internal class ChannelMessageHandler : mYSvVbUVcpgD3fE1HHC.ChannelHandlerBase, WtRvbMxLLte3KLrvVZ4.IChannelListener, JueJfmUxvRW4RN3Dc46.IChannel
	{
		private T9pKZcNDJJgiQqLQAUV.IMessageForwarder forwarder;
		protected IAgileLogger logger;
		private string channelName;

		public void SetForwarder(T9pKZcNDJJgiQqLQAUV.IMessageForwarder messageForwarder)
		{
			forwarder = messageForwarder;
		}

		public void SetLogger(IAgileLogger agileLogger)
		{
			logger = agileLogger;
		}

		public string GetChannelName()
		{
			return channelName;
		}

		public void SetChannelName(string name)
		{
			channelName = name;
		}

		protected override void DispatchToUsers(Message message, IEnumerable<string> destUserIDs, bool post, ActionTypeOnChannelIsBusy action)
		{
			try
			{
				// The void overload returns nothing, so a failure shows only as a logged
				// exception. A null forwarder also ends here as a caught NullReferenceException,
				// provided the logger is set.
				forwarder.f8hGqwUs9NC(channelName, message, destUserIDs, post, action);
			}
			catch (Exception ex)
			{
				logger.Log(ex, string.Format(Resources.ResourceStringDecoder.DecodeResourceString(22134), message.Header.MessageType), ErrorLevel.High);
			}
		}

		protected override bool DispatchToUser(Message message, string destUserID, bool post, ActionTypeOnChannelIsBusy action)
		{
			try
			{
				return forwarder.f8hGqwUs9NC(channelName, message, destUserID, post, action);
			}
			catch (Exception ex)
			{
				logger.Log(ex, string.Format(Resources.ResourceStringDecoder.DecodeResourceString(22330), message.Header.MessageType, destUserID), ErrorLevel.High);
				// A caught exception is reported as false, so callers see only an unsuccessful
				// send.
				return false;
			}
		}

		protected override bool DispatchToUserChannel(Message message, string destUserID, string destAddress, int timeout, bool post)
		{
			try
			{
				return forwarder.f8hGqwUs9NC(channelName, message, destUserID, destAddress, timeout, post);
			}
			catch (Exception ex)
			{
				logger.Log(ex, string.Format(Resources.ResourceStringDecoder.DecodeResourceString(22330), message.Header.MessageType, destUserID), ErrorLevel.High);
				return false;
			}
		}

		protected override void ForwardEnvelope(Message message)
		{
			try
			{
				forwarder.PMVGq06ev0L(channelName, message);
			}
			catch (Exception ex)
			{
				logger.Log(ex, string.Format(Resources.ResourceStringDecoder.DecodeResourceString(22556), message.Header.MessageType, message.Header.DestUserID), ErrorLevel.High);
			}
		}

		public void ForwardToDestination(Message message)
		{
			// Sends to the user named in the message's own header, with post set to true and the
			// Continue busy action. The bool that DispatchToUser returns is not passed on.
			DispatchToUser(message, message.Header.DestUserID, true, ActionTypeOnChannelIsBusy.Continue);
		}
	}
}
