namespace CycleEngineActors {
    using ESBasic.Threading.Engines;
    using PresenceClient;

    internal class CycleEngineActor : IEngineActor {
        private AgileCycleEngine engine;
        private ChatServiceClient client;

        public CycleEngineActor() {
        }

        /// <summary>
        /// Sends the client's heartbeat every detectSpanInSecs seconds once started.
        /// </summary>
        public CycleEngineActor(ChatServiceClient client, int detectSpanInSecs) {
            this.client = client;
            this.engine = new AgileCycleEngine(this);
            this.engine.DetectSpanInSecs = detectSpanInSecs;
        }
        public void StartEngine() {
            // A DetectSpanInSecs of zero or less leaves the engine stopped, so no heartbeats are
            // sent.
            if (this.engine.DetectSpanInSecs > 0)
                this.engine.Start();
        }

        public void StopEngine() {
            this.engine.Stop();
        }

        public bool EngineAction() {
            this.ProcessPushOut();
            return true;
        }

        public void ProcessPushOut() {
            // Heartbeats are skipped until a client is set and initialized.
            if (this.client == null || !this.client.IsInitialized()) {
                return;
            }
            this.client.SendHeartBeat();
        }
    }
}
