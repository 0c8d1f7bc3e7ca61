/*
 * Stores a three-argument callback and its arguments. PostToUiThread queues DoExecute on the
 * main-thread dispatcher, which calls the callback there and reports any exception in a message
 * box.
 */
namespace DispatchThreeArgs
{
    using System;
    using System.Runtime.CompilerServices;
    using CPF;
    using CPF.Controls;
    using CPF.Threading;
    using ESBasic;

    /// <summary>
    /// UiSafeInvoker的参数化封装
    /// </summary>
    internal class ThreeArgUiInvoker<t_P1, t_P2, t_P3>
    {
        private t_P1 _Para1;
        private t_P2 _Para2;
        private t_P3 _Para3;
        private CbGeneric<t_P1, t_P2, t_P3> _Action;

        /// <summary>
        /// UiSafeInvoker的参数化封装
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ThreeArgUiInvoker(CbGeneric<t_P1, t_P2, t_P3> _Action, t_P1 _Para1, t_P2 _Para2, t_P3 _Para3)
        {
            this._Para1 = _Para1;
            this._Para2 = _Para2;
            this._Para3 = _Para3;
            this._Action = _Action;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostToUiThread()
        {
            // BeginInvoke queues the work rather than waiting for it, so the callback may not have
            // run when this returns. The stored arguments are read on the UI thread, not on the
            // posting thread.
            Dispatcher.MainThread.BeginInvoke(new Action(this.DoExecute));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoExecute()
        {
            try
            {
                this._Action(this._Para1, this._Para2, this._Para3);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
