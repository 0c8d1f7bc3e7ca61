/*
 * Packages a seven-argument callback with its arguments so it can run on the UI thread; it has the
 * most parameters of the invokers used by UiSafeInvoker.ActionOnUI. Values pass from the
 * constructor into fields, PostToUiThread puts DoExecute on the main-thread dispatcher queue, and
 * DoExecute passes the values to the callback in their original order.
 */
namespace DispatchSevenArgs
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
    internal class SevenArgUiInvoker<t_P1, t_P2, t_P3, t_P4, t_P5, t_P6, t_P7>
    {
        private t_P1 _Para1;
        private t_P2 _Para2;
        private t_P3 _Para3;
        private t_P4 _Para4;
        private t_P5 _Para5;
        private t_P6 _Para6;
        private t_P7 _Para7;
        private CbGeneric<t_P1, t_P2, t_P3, t_P4, t_P5, t_P6, t_P7> _Action;

        /// <summary>
        /// UiSafeInvoker的参数化封装
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SevenArgUiInvoker(CbGeneric<t_P1, t_P2, t_P3, t_P4, t_P5, t_P6, t_P7> _Action, t_P1 _Para1, t_P2 _Para2, t_P3 _Para3, t_P4 _Para4, t_P5 _Para5, t_P6 _Para6, t_P7 _Para7)
        {
            this._Para1 = _Para1;
            this._Para2 = _Para2;
            this._Para3 = _Para3;
            this._Para4 = _Para4;
            this._Para5 = _Para5;
            this._Para6 = _Para6;
            this._Para7 = _Para7;
            this._Action = _Action;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostToUiThread()
        {
            // The posted delegate is bound to this instance, so the object stays reachable until
            // the dispatcher runs it. Calling PostToUiThread twice queues two runs with the same
            // stored arguments.
            Dispatcher.MainThread.BeginInvoke(new Action(this.DoExecute));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoExecute()
        {
            try
            {
                this._Action(this._Para1, this._Para2, this._Para3, this._Para4, this._Para5, this._Para6, this._Para7);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
