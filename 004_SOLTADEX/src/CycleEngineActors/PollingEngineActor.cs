using ClientNetworking;
using ESBasic.Threading.Engines;

namespace CycleEngineActors
{
    /// <summary>
    /// 定时处理会话中的待处理工作
    /// </summary>
    internal class PollingEngineActor : IEngineActor
    {
        private AgileCycleEngine detectEngine;
        private ClientSession hosterConnectionManager;

        #region IEngineActor 成员

        public void RunCycleLoop()
        {
            // A span of zero or less leaves the engine stopped, which turns polling off.
            if (this.detectEngine.DetectSpanInSecs > 0)
            {
                this.detectEngine.Start();
            }
        }

        public void StopCycle()
        {
            this.detectEngine.Stop();
        }

        /// <summary>
        /// Returning true keeps the engine cycling after each pass.
        /// </summary>
        public bool EngineAction()
        {
            this.DrainPendingWork();
            return true;
        }
        #endregion

        public void DrainPendingWork()
        {
            // With no session assigned, each cycle does nothing.
            if (this.hosterConnectionManager == null)
            {
                return;
            }

            bool hasPendingWork = this.hosterConnectionManager.HasPendingWork();
            if (hasPendingWork)
            {
                this.hosterConnectionManager.ProcessPendingWork();
            }
        }
    }
}
