// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ESBasic.Threading.Engines
{
	public interface IEngineActor
	{
		/// <summary>
		/// One cycle of work; returning false stops the engine.
		/// </summary>
		bool EngineAction();
	}

	/// <summary>
	/// Runs DoDetect on a background thread, then waits DetectSpanInSecs seconds (0 = no wait), until
	/// Stop/StopAsyn is called or DoDetect returns false.
	/// </summary>
	public abstract class BaseCycleEngine
	{
		private readonly object locker = new object();
		private Thread thread;
		private ManualResetEvent stopSignal;

		public int DetectSpanInSecs { get; set; }

		public bool IsRunning
		{
			get
			{
				lock (this.locker)
				{
					return this.thread != null;
				}
			}
		}

		protected abstract bool DoDetect();

		public void Start()
		{
			lock (this.locker)
			{
				if (this.thread != null)
				{
					return;
				}
				this.stopSignal = new ManualResetEvent(false);
				this.thread = new Thread(this.Worker);
				this.thread.IsBackground = true;
				this.thread.Name = this.GetType().Name;
				this.thread.Start(this.stopSignal);
			}
		}

		/// <summary>
		/// Stops the cycle and waits for the running cycle to end (not when called from the engine's own thread).
		/// </summary>
		public void Stop()
		{
			Thread running = this.Signal();
			if (running != null && running != Thread.CurrentThread)
			{
				running.Join();
			}
		}

		/// <summary>
		/// Stops the cycle without waiting for it.
		/// </summary>
		public void StopAsyn()
		{
			this.Signal();
		}

		private Thread Signal()
		{
			lock (this.locker)
			{
				Thread running = this.thread;
				if (running != null)
				{
					this.stopSignal.Set();
					this.thread = null;
				}
				return running;
			}
		}

		private void Worker(object state)
		{
			ManualResetEvent signal = (ManualResetEvent)state;
			while (!signal.WaitOne(0))
			{
				bool goOn;
				try
				{
					goOn = this.DoDetect();
				}
				catch (Exception ee)
				{
					Trace.WriteLine(this.GetType().FullName + " cycle failed: " + ee);
					goOn = true;
				}
				if (!goOn)
				{
					lock (this.locker)
					{
						if (this.stopSignal == signal)
						{
							this.thread = null;
						}
					}
					return;
				}
				int span = this.DetectSpanInSecs;
				if (span > 0 && signal.WaitOne(span * 1000))
				{
					return;
				}
			}
		}
	}

	/// <summary>
	/// The cycle engine driving an IEngineActor.
	/// </summary>
	public class AgileCycleEngine : BaseCycleEngine
	{
		private readonly IEngineActor actor;

		public AgileCycleEngine(IEngineActor actor)
		{
			this.actor = actor;
		}

		protected override bool DoDetect()
		{
			return this.actor.EngineAction();
		}
	}

	public interface IWorkProcesser<T>
	{
		void Process(T work);
	}

	/// <summary>
	/// Queues works and has WorkerThreadCount background threads hand each one to WorkProcesser.
	/// At most MaxWaitWorkCount works wait; a work added beyond that is dropped.
	/// </summary>
	public class WorkerEngine<T>
	{
		private readonly Queue<T> queue = new Queue<T>();
		private bool started;

		public WorkerEngine()
		{
			this.WorkerThreadCount = 1;
			this.MaxWaitWorkCount = int.MaxValue;
		}

		public int WorkerThreadCount { get; set; }

		public IWorkProcesser<T> WorkProcesser { get; set; }

		public int MaxWaitWorkCount { get; private set; }

		public int WorkCount
		{
			get
			{
				lock (this.queue)
				{
					return this.queue.Count;
				}
			}
		}

		public void Initialize(int maxWaitWorkCount)
		{
			this.MaxWaitWorkCount = maxWaitWorkCount;
		}

		public void Start()
		{
			lock (this.queue)
			{
				if (this.started)
				{
					return;
				}
				this.started = true;
			}
			for (int i = 0; i < Math.Max(1, this.WorkerThreadCount); i++)
			{
				Thread worker = new Thread(this.Work);
				worker.IsBackground = true;
				worker.Name = "WorkerEngine-" + i;
				worker.Start();
			}
		}

		public void AddWork(T work)
		{
			lock (this.queue)
			{
				if (this.queue.Count >= this.MaxWaitWorkCount)
				{
					return;
				}
				this.queue.Enqueue(work);
				Monitor.Pulse(this.queue);
			}
		}

		private void Work()
		{
			while (true)
			{
				T work;
				lock (this.queue)
				{
					while (this.queue.Count == 0)
					{
						Monitor.Wait(this.queue);
					}
					work = this.queue.Dequeue();
				}
				try
				{
					this.WorkProcesser.Process(work);
				}
				catch (Exception ee)
				{
					Trace.WriteLine("WorkerEngine work failed: " + ee);
				}
			}
		}
	}
}

namespace ESBasic.Threading.Application
{
	using ESBasic.Threading.Engines;

	public interface IHeartBeatChecker
	{
		int DetectSpanInSecs { get; set; }

		int SurviveSpanInSecs { get; set; }

		event CbGeneric<string> SomeOneTimeOuted;

		void Initialize();

		void RegisterOrActivate(string id);

		void Unregister(string id);

		void Clear();
	}

	/// <summary>
	/// Keeps the last activation time of each registered id; every DetectSpanInSecs it drops the ids silent
	/// for more than SurviveSpanInSecs and raises SomeOneTimeOuted for each.
	/// </summary>
	public class HeartBeatChecker : BaseCycleEngine, IHeartBeatChecker
	{
		private readonly Dictionary<string, DateTime> lastActive = new Dictionary<string, DateTime>();

		public event CbGeneric<string> SomeOneTimeOuted;

		public int SurviveSpanInSecs { get; set; }

		public void Initialize()
		{
			this.Start();
		}

		public void RegisterOrActivate(string id)
		{
			lock (this.lastActive)
			{
				this.lastActive[id] = DateTime.Now;
			}
		}

		public void Unregister(string id)
		{
			lock (this.lastActive)
			{
				this.lastActive.Remove(id);
			}
		}

		public void Clear()
		{
			lock (this.lastActive)
			{
				this.lastActive.Clear();
			}
		}

		protected override bool DoDetect()
		{
			DateTime deadline = DateTime.Now.AddSeconds(-this.SurviveSpanInSecs);
			List<string> timedOut = new List<string>();
			lock (this.lastActive)
			{
				foreach (KeyValuePair<string, DateTime> pair in this.lastActive)
				{
					if (pair.Value < deadline)
					{
						timedOut.Add(pair.Key);
					}
				}
				foreach (string id in timedOut)
				{
					this.lastActive.Remove(id);
				}
			}
			foreach (string id in timedOut)
			{
				CbGeneric<string> handler = this.SomeOneTimeOuted;
				if (handler != null)
				{
					handler(id);
				}
			}
			return true;
		}
	}
}
