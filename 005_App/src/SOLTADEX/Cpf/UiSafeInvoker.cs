/*
 * Static entry points that run a callback on the UI thread, choosing a wrapper by argument count.
 * The zero- and one-argument forms use MainThreadInvoker and ParameterizedInvoker. The two- to
 * seven-argument forms build the matching TwoArgUiInvoker through SevenArgUiInvoker and call
 * PostToUiThread, which queues the call on the main-thread dispatcher and shows any exception in a
 * message box. Each call creates a fresh wrapper, so calls share no state, and only the
 * zero-argument form has a blocking variant.
 */
namespace SOLTADEX.Cpf
{
    using System.Runtime.CompilerServices;
    using CPF;
    using CPF.Controls;
    using CPF.Threading;
    using ESBasic;
    using ThreadDispatch;
    using ThreadDispatchGeneric;
    using DispatchTwoArgs;
    using DispatchThreeArgs;
    using DispatchFourArgs;
    using DispatchFiveArgs;
    using DispatchSixArgs;
    using DispatchSevenArgs;

    /// <summary>
    /// 在UI线程上操作的辅助类。
    /// </summary>
    public static class UiSafeInvoker
    {
        #region ============ 无参 ==============
        /// <summary>
        /// 在UI线程执行特定的操作。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI(ESBasic.CbGeneric _action)
        {
            // InvokeLater is the non-blocking counterpart of the InvokeNow call used in
            // ActionOnUISync.
            MainThreadInvoker wrap = new MainThreadInvoker(_action);
            wrap.InvokeLater();
        }

        /// <summary>
        /// 在界面线程上同步(阻塞调用线程)执行Action。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUISync(ESBasic.CbGeneric _action)
        {
            // This is the only overload that uses InvokeNow; every overload that takes arguments
            // goes through InvokeLater or PostToUiThread instead.
            MainThreadInvoker wrap = new MainThreadInvoker(_action);
            wrap.InvokeNow();
        }
        #endregion


        #region =========== 一个参数 =============
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg>(ESBasic.CbGeneric<TArg> _action, TArg _arg)
        {
            // One argument goes through ParameterizedInvoker rather than the invoker classes
            // above, so its error handling is whatever that type does and may differ from the
            // message box used for two to seven arguments.
            ParameterizedInvoker<TArg> wrap = new ParameterizedInvoker<TArg>(_action, _arg);
            wrap.InvokeLater();
        }

        #endregion

        #region ============== 两个参数 ===============
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg, TArg1>(ESBasic.CbGeneric<TArg, TArg1> _action, TArg _arg, TArg1 _arg1)
        {
            // TArg and TArg1 map to the wrapper's t_P1 and t_P2 in order. The wrapper is not kept
            // here, because the queued delegate holds it until it runs.
            TwoArgUiInvoker<TArg, TArg1> wrap = new TwoArgUiInvoker<TArg, TArg1>(_action, _arg, _arg1);
            wrap.PostToUiThread();
        }

        #endregion

        #region ============ 三个参数 =================
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg, TArg1, TArg2>(ESBasic.CbGeneric<TArg, TArg1, TArg2> _action, TArg _arg, TArg1 _arg1, TArg2 _arg2)
        {
            // Type arguments are forwarded by position, so the callback receives _arg, _arg1 and
            // _arg2 exactly as passed; they are taken now but used later on the UI thread.
            ThreeArgUiInvoker<TArg, TArg1, TArg2> wrap = new ThreeArgUiInvoker<TArg, TArg1, TArg2>(_action, _arg, _arg1, _arg2);
            wrap.PostToUiThread();
        }
        #endregion

        #region ============ 四个参数 =================
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg, TArg1, TArg2, TArg3>(ESBasic.CbGeneric<TArg, TArg1, TArg2, TArg3> _action, TArg _arg, TArg1 _arg1, TArg2 _arg2, TArg3 _arg3)
        {
            // Example: ActionOnUI(cb, 1, "a", x, y) stores 1, "a", x and y in a FourArgUiInvoker
            // and returns; later the UI thread runs cb(1, "a", x, y).
            FourArgUiInvoker<TArg, TArg1, TArg2, TArg3> wrap = new FourArgUiInvoker<TArg, TArg1, TArg2, TArg3>(_action, _arg, _arg1, _arg2, _arg3);
            wrap.PostToUiThread();
        }
        #endregion


        #region ============ 五个参数 =================
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg, TArg1, TArg2, TArg3, TArg4>(
            ESBasic.CbGeneric<TArg, TArg1, TArg2, TArg3, TArg4> _action, TArg _arg, TArg1 _arg1, TArg2 _arg2, TArg3 _arg3, TArg4 _arg4)
        {
            // Exceptions thrown by _action are caught on the UI thread and shown in a message box,
            // so they do not reach this caller.
            FiveArgUiInvoker<TArg, TArg1, TArg2, TArg3, TArg4> wrap = new FiveArgUiInvoker<TArg, TArg1, TArg2, TArg3, TArg4>(_action, _arg, _arg1, _arg2, _arg3, _arg4);
            wrap.PostToUiThread();
        }
        #endregion


        #region ============ 六个参数 =================
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg, TArg1, TArg2, TArg3, TArg4, TArg5>(
            ESBasic.CbGeneric<TArg, TArg1, TArg2, TArg3, TArg4, TArg5> _action, TArg _arg, TArg1 _arg1, TArg2 _arg2, TArg3 _arg3, TArg4 _arg4, TArg5 _arg5)
        {
            // A null _action is accepted here and fails only when the UI thread runs it, where the
            // wrapper shows the resulting error message.
            SixArgUiInvoker<TArg, TArg1, TArg2, TArg3, TArg4, TArg5> wrap = new SixArgUiInvoker<TArg, TArg1, TArg2, TArg3, TArg4, TArg5>(_action, _arg, _arg1, _arg2, _arg3, _arg4, _arg5);
            wrap.PostToUiThread();
        }
        #endregion


        #region ============ 七个参数 =================
        /// <summary>
        /// 在UI线程执行特定的操作(参数化的Action)。
        /// <para>用于界面控件刷新等。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ActionOnUI<TArg, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>(
            ESBasic.CbGeneric<TArg, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6> _action, TArg _arg, TArg1 _arg1, TArg2 _arg2, TArg3 _arg3, TArg4 _arg4, TArg5 _arg5, TArg6 _arg6)
        {
            // Seven is the largest argument count offered; a callback with more parameters has no
            // matching overload.
            SevenArgUiInvoker<TArg, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6> wrap = new SevenArgUiInvoker<TArg, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>(_action, _arg, _arg1, _arg2, _arg3, _arg4, _arg5, _arg6);
            wrap.PostToUiThread();
        }
        #endregion

    }
}
