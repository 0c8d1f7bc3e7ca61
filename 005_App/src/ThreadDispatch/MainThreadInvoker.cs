/*
 * Runs a stored callback on the CPF main thread, either queued with BeginInvoke through
 * InvokeLater or run with Invoke through InvokeNow. Both paths go through RunCallback, which
 * catches any exception the callback throws and shows its message in a message box.
 */
using CPF.Controls;
using CPF.Threading;
using ESBasic;
using SOLTADEX.Passive;
using System;
using System.Runtime.CompilerServices;

namespace ThreadDispatch
{
    internal class MainThreadInvoker
    {
		private CbGeneric callback;

        public MainThreadInvoker(CbGeneric callback)
        {
            this.callback = callback;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvokeLater()
        {
            Dispatcher.MainThread.BeginInvoke(new Action(RunCallback));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvokeNow()
        {
            Dispatcher.MainThread.Invoke(new Action(RunCallback));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunCallback()
        {
            try
            {
                this.callback.Invoke();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, null, null);
            }
        }
    }
}
