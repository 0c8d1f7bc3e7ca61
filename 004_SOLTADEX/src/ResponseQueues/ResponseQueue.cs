using System;
using System.Collections.Generic;
using System.Threading;
using Callbacks;
using SOLTADEX.Communication.Basic;

namespace ResponseQueues
{
	/// <summary>
	/// Matches responses to the requests that wait for them, by message type and message ID: a caller
	/// either blocks in PickupResponse or registers a callback. A response nobody waits for is kept for
	/// ResponseTTL seconds.
	/// </summary>
	internal class ResponseQueue : IResponseQueue
	{
		private class Waiter
		{
			public ManualResetEventSlim Signal;
			public ResponseCallback Callback;
			public object State;
			public Message Response;
			public DateTime Created = DateTime.Now;
		}

		private Dictionary<long, Waiter> waiters = new Dictionary<long, Waiter>();
		private Timer timer;

		public ResponseQueue(int responseTTL, int timeoutSec)
		{
			this.ResponseTTL = responseTTL;
			this.TimeoutSec = timeoutSec;
			this.timer = new Timer(this.Expire, null, 1000, 1000);
		}

		public int ResponseTTL { get; private set; }

		/// <summary>
		/// How long a request waits for its response; zero or less waits without limit.
		/// </summary>
		public int TimeoutSec { get; private set; }

		private static long Key(int messageType, int messageID)
		{
			return ((long)messageType << 32) | (uint)messageID;
		}

		public void PushResponse(Message response)
		{
			long key = Key(response.Header.MessageType, response.Header.MessageID);
			Waiter waiter;
			lock (this.waiters)
			{
				if (!this.waiters.TryGetValue(key, out waiter))
				{
					this.waiters[key] = new Waiter { Response = response };
					return;
				}
				if (waiter.Callback != null)
				{
					this.waiters.Remove(key);
				}
				waiter.Response = response;
			}
			if (waiter.Callback != null)
			{
				waiter.Callback(null, response, waiter.State);
			}
			else if (waiter.Signal != null)
			{
				waiter.Signal.Set();
			}
		}

		public void RegisterCallback(int messageType, int messageID, ResponseCallback callback, object state)
		{
			long key = Key(messageType, messageID);
			Message early = null;
			lock (this.waiters)
			{
				Waiter waiter;
				if (this.waiters.TryGetValue(key, out waiter) && waiter.Response != null)
				{
					this.waiters.Remove(key);
					early = waiter.Response;
				}
				else
				{
					this.waiters[key] = new Waiter { Callback = callback, State = state };
				}
			}
			if (early != null)
			{
				callback(null, early, state);
			}
		}

		public Message PickupResponse(int messageType, int messageID)
		{
			long key = Key(messageType, messageID);
			Waiter waiter;
			lock (this.waiters)
			{
				if (!this.waiters.TryGetValue(key, out waiter))
				{
					waiter = new Waiter();
					this.waiters[key] = waiter;
				}
				if (waiter.Response != null)
				{
					this.waiters.Remove(key);
					return waiter.Response;
				}
				waiter.Signal = new ManualResetEventSlim(false);
			}
			bool arrived = waiter.Signal.Wait(this.TimeoutSec > 0 ? this.TimeoutSec * 1000 : Timeout.Infinite);
			lock (this.waiters)
			{
				this.waiters.Remove(key);
			}
			if (!arrived)
			{
				throw new TimeoutException(string.Format("No response of type {0} to message {1} within {2} s.", messageType, messageID, this.TimeoutSec));
			}
			return waiter.Response;
		}

		/// <summary>
		/// Drops responses nobody claimed within ResponseTTL and fails callbacks that waited longer than
		/// TimeoutSec.
		/// </summary>
		private void Expire(object state)
		{
			List<Waiter> timedOut = new List<Waiter>();
			lock (this.waiters)
			{
				foreach (KeyValuePair<long, Waiter> pair in new List<KeyValuePair<long, Waiter>>(this.waiters))
				{
					double age = (DateTime.Now - pair.Value.Created).TotalSeconds;
					if (pair.Value.Callback == null && pair.Value.Signal == null && age > this.ResponseTTL)
					{
						this.waiters.Remove(pair.Key);
					}
					else if (pair.Value.Callback != null && this.TimeoutSec > 0 && age > this.TimeoutSec)
					{
						this.waiters.Remove(pair.Key);
						timedOut.Add(pair.Value);
					}
				}
			}
			foreach (Waiter waiter in timedOut)
			{
				waiter.Callback(new TimeoutException("No response within the timeout."), null, waiter.State);
			}
		}

		public void Dispose()
		{
			this.timer.Dispose();
		}
	}
}
