/*
 * Runs Message items on worker threads: the constructor builds and starts a WorkerEngine with this
 * object as its processor, so AddWork can be used at once. The engine hands each queued message to
 * Process, which forwards it to the callback given at construction.
 */
using ESBasic;
using ESBasic.Threading.Engines;
using SOLTADEX.Communication.Basic;

namespace App.WorkDispatch
{
    class WorkDispatcher : ESBasic.Threading.Engines.IWorkProcesser<Message>    
    {        
        ESBasic.Threading.Engines.WorkerEngine<Message> mEngine;        
        ESBasic.CbGeneric<Message> mCallback;

        public WorkDispatcher(int taskThreadCount, ESBasic.CbGeneric<Message> callback)        
        {
            mEngine = new ESBasic.Threading.Engines.WorkerEngine<Message>();
            this.mCallback = callback;
            mEngine.WorkerThreadCount = taskThreadCount;
            mEngine.WorkProcesser = this;
            mEngine.Initialize(100 * 1000);           
            mEngine.Start();
        }

        /// <summary>
        /// Called from the engine's threads rather than from the thread that called AddWork.
        /// </summary>
        public void Process(Message obj)        
        {            
            mCallback(obj);
        }

        public void AddWork(Message task)        
        {          
            mEngine.AddWork(task);
        }

        public void GetQueueCounts(out int workCount, out int maxWorkCount)         
        {
            workCount = mEngine.WorkCount;
            maxWorkCount = mEngine.MaxWaitWorkCount;         
        }
    }
}
