using System;

using ESBasic.Helpers;
using ESBasic.Loggers;

using SOLTADEX.Communication.Basic.Engine.ContractStyle;

using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream
{
    /// <summary>
    /// BaseSerializeController协议。
    /// </summary>
    [Serializable]
    public abstract class BaseSerializeContract : System.ICloneable
    {


        /// <summary>
        /// 转成流
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public byte[] ToStream()
        {
            return SerializeHelper.SerializeObject(this);
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// 从消息体反序列化，失败时返回默认值。
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static T Deserialize<T>(MessageBuffer message)
        {
            try
            {
                return (T)SerializeHelper.DeserializeBytes(message.Body.Data, message.Body.Offset, message.GetHeader().GetBodyLength());
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsAvailable()
        {
            return true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static bool IsUnavailable()
        {
            return false;
        }
    }
}
