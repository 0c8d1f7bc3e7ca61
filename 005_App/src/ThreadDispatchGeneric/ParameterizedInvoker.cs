/*
 * Queues a callback on the CPF main thread with BeginInvoke, together with an argument stored when
 * the object is built. RunCallback passes that argument to the callback and catches any exception
 * it throws, showing the message in a message box.
 */
using CPF.Controls;
using CPF.Threading;
using ESBasic;
using SOLTADEX.Passive;
using System;
using System.Runtime.CompilerServices;

namespace ThreadDispatchGeneric
{
    internal class ParameterizedInvoker<T>
    {
        private T argument;
        private CbGeneric<T> callback;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParameterizedInvoker(CbGeneric<T> callback, T argument)
        {
            this.argument = argument;
            this.callback = callback;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvokeLater()
        {
            Dispatcher.MainThread.BeginInvoke(new Action(RunCallback));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunCallback()
        {
            try
            {
                this.callback.Invoke(this.argument);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, null, null);
            }
        }
    }
}
