using ESBasic.Helpers;
using System;

namespace SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream
{
    /// <summary>
    /// 为Contract约定式序列化类型定义基类。
    /// </summary>
    [Serializable]
    public abstract class BaseSerializeContract : ICloneable
    {
        /// <summary>
        /// 将自身序列化为字节数组。
        /// </summary>
        public byte[] ToStream()
        {
            return SerializeHelper.SerializeObject(this);
        }

        /// <summary>
        /// 克隆自身。提供接口方法.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #region static方法

        internal static T DeserializeOrDefault<T>(DataPacket packet)
        {
            try
            {
                return (T)SerializeHelper.DeserializeBytes(packet.Body.Data, packet.Body.Offset, packet.GetHeader().GetBodyLength());
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        #endregion
    }
}
