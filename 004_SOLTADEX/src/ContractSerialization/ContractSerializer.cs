/*
 * Converts contract objects to and from byte arrays using one of two serializers. Types derived
 * from BaseSerializeContract go through ESBasic's SerializeHelper, and all other types go through
 * the PropertySerialization singleton. Serialize chooses by the runtime object, while Deserialize
 * chooses by the type argument against the type cached by the static constructor.
 */
using ESBasic.Helpers;
using ContractSerialization;
using System;
using System.Runtime.CompilerServices;

namespace ContractSerialization
{
    static class ContractSerializer
    {
        private static  Type baseContractType;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Serialize<T>(T  contract)
        {
        var baseContract = contract as SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream.BaseSerializeContract;
        if (baseContract != null)
        {
            return ESBasic.Helpers.SerializeHelper.SerializeObject(contract);
        }
        else
        {
            return PropertySerialization.Serializer.GetInstance().Serialize<T>(contract);
        }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static  T Deserialize<T>(byte[] a, int b) where T:new()
        {
        Type contractType = typeof(T);
        // IsSubclassOf is false when T is exactly the base type, so that T takes the property path
        // here.
        if (contractType.IsSubclassOf(baseContractType))
        {
            // Reads from offset b to the end of the array. For example, a 100-byte array with b =
            // 8 passes 92 bytes.
            return (T)ESBasic.Helpers.SerializeHelper.DeserializeBytes(a, b, a.Length - b);
        }
        else
        {
            return PropertySerialization.Serializer.GetInstance().Deserialize<T>(a, b);
        }
        }
    static ContractSerializer()
{
	baseContractType = typeof(SOLTADEX.Communication.Basic.Engine.ContractStyle.Stream.BaseSerializeContract);
}
    }
}
