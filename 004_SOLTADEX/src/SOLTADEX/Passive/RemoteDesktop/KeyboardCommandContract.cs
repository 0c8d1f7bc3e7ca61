/*
 * Carries one keyboard event for the queue: whether the key went down or came up, and which key as
 * an integer. Both fields are plain values with no range check, so any int is accepted as
 * KeyValue. The empty constructor leaves Down false and KeyValue 0, which reads as a key-up of key
 * 0 until the properties are set.
 */
namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    ///  丢到队列中的键盘事件的实体
    /// </summary>
    public class KeyboardCommandContract
    {
        bool down;
        /// <summary>
        /// true:按下 false :弹起
        /// </summary>
        public bool Down
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return down;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                down = value;
            }
        }

        /// <summary>
        /// The key is kept as a bare int, so the meaning of each number is fixed only by the code
        /// that fills and reads this contract.
        /// </summary>
        int keyValue;
        /// <summary>
        ///  按键的枚举的整数值
        /// </summary>
        public int KeyValue
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return keyValue;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                keyValue = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public KeyboardCommandContract()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public KeyboardCommandContract(bool down, int keyValue)
        {
            this.down = down;
            this.keyValue = keyValue;
        }
    }
}
