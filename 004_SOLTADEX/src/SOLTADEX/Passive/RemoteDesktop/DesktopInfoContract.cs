/*
 * Describes a remote desktop session's parameters: screen size, whether control is allowed,
 * whether output conditions are met, and a ZMachineType value. It can also rebuild itself from
 * serialized bytes through the PropertySerialization Serializer. DeserializeCompatitable widens an
 * 18-byte payload to 22 bytes by appending four zero bytes before deserializing, so the last four
 * bytes the serializer reads are zero. Payloads of any other length go to the serializer
 * unchanged.
 */
using System;
using System.Drawing;
using SOLTADEX.Passive.Video;
using PropertySerialization;

namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    ///  队列传送的远程桌面信息实体
    /// </summary>
    public class DesktopInfoContract
    {
        public DesktopInfoContract()
        {
        }

        /// <summary>
        /// Mind the argument order: output comes before allowControl here, although the properties
        /// are declared the other way round. Callers passing positional booleans must follow the
        /// constructor's order, or the two flags end up swapped.
        /// </summary>
        public DesktopInfoContract(Size srceenSize, bool output, bool allowControl, MachineType machineType)
        {
            this.srceenSize = srceenSize;
            this.output = output;
            this.allowControl = allowControl;
            this.zMachineType = machineType;
        }

        Size srceenSize;
        /// <summary>
        ///  桌面区域大小
        /// </summary>
        public Size SrceenSize
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return srceenSize;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                srceenSize = value;
            }
        }

        bool allowControl;
        /// <summary>
        ///  是否允许控制
        /// </summary>
        public bool AllowControl
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return allowControl;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                allowControl = value;
            }
        }

        bool output;
        /// <summary>
        ///  是否满足输出条件
        /// </summary>
        public bool Output
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return output;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                output = value;
            }
        }

        /// <summary>
        ///  机器类型
        /// </summary>
        MachineType zMachineType;

        public MachineType ZMachineType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return zMachineType;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                zMachineType = value;
            }
        }

        /// <summary>
        /// 反序列化兼容代码：长度为18字节的旧版数据，先在末尾补齐4个零字节再反序列化
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DesktopInfoContract DeserializeCompatitable(byte[] contract)
        {
            // Only a length of exactly 18 triggers padding; 22 bytes and every other size take the
            // direct path below. Reading Length means contract must not be null.
            if (contract.Length == 18)
            {
                byte[] tmp = new byte[22];
                // BitConverter.GetBytes on the int 0 yields four zero bytes, exactly the 22 − 18
                // gap being filled.
                byte[] zero = BitConverter.GetBytes(0);
                // Example: an 18-byte input lands at offsets 0–17 and the zeros at offsets 18–21.
                // The two copies touch ranges that don't overlap, so their order makes no
                // difference to the result.
                Buffer.BlockCopy(zero,0,tmp, contract.Length,zero.Length);
                Buffer.BlockCopy(contract, 0, tmp, 0, contract.Length);

                // Deserialization starts at offset 0 of the padded 22-byte buffer, not of the
                // original array.
                return Serializer.GetInstance().Deserialize<DesktopInfoContract>(tmp, 0);
            }

            return Serializer.GetInstance().Deserialize<DesktopInfoContract>(contract, 0);
        }
    }
}
