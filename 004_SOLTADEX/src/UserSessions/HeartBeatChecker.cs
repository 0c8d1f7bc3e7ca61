using System;
using System.Collections.Generic;
using System.Threading;
using ESBasic;

namespace UserSessions
{
	/// <summary>
	/// Watches each user's last sign of life and reports those silent for longer than the survive span.
	/// </summary>
	internal interface IHeartBeatChecker
	{
		int DetectSpanInSecs { get; set; }

		int SurviveSpanInSecs { get; set; }

		event CbGeneric<string> SomeOneTimeOuted;

		void Initialize();

		void RegisterOrActivate(string userID);

		void Unregister(string userID);

		void Clear();
	}

	/// <summary>
	/// Checks every DetectSpanInSecs; a survive span of zero or less turns the check off.
	/// </summary>
	internal class HeartBeatChecker : IHeartBeatChecker
	{
		private Dictionary<string, DateTime> lastActive = new Dictionary<string, DateTime>();
		private Timer timer;

		public int DetectSpanInSecs { get; set; }

		public int SurviveSpanInSecs { get; set; }

		public event CbGeneric<string> SomeOneTimeOuted;

		public void Initialize()
		{
			if (this.SurviveSpanInSecs > 0)
			{
				this.timer = new Timer(this.Check, null, this.DetectSpanInSecs * 1000, this.DetectSpanInSecs * 1000);
			}
		}

		public void RegisterOrActivate(string userID)
		{
			lock (this.lastActive)
			{
				this.lastActive[userID] = DateTime.Now;
			}
		}

		public void Unregister(string userID)
		{
			lock (this.lastActive)
			{
				this.lastActive.Remove(userID);
			}
		}

		public void Clear()
		{
			lock (this.lastActive)
			{
				this.lastActive.Clear();
			}
		}

		private void Check(object state)
		{
			DateTime limit = DateTime.Now.AddSeconds(-this.SurviveSpanInSecs);
			List<string> silent = new List<string>();
			lock (this.lastActive)
			{
				foreach (KeyValuePair<string, DateTime> pair in this.lastActive)
				{
					if (pair.Value < limit)
					{
						silent.Add(pair.Key);
					}
				}
				foreach (string userID in silent)
				{
					this.lastActive.Remove(userID);
				}
			}
			CbGeneric<string> handler = this.SomeOneTimeOuted;
			foreach (string userID in silent)
			{
				if (handler != null)
				{
					handler(userID);
				}
			}
		}

		public void Stop()
		{
			if (this.timer != null)
			{
				this.timer.Dispose();
			}
		}
	}
}
