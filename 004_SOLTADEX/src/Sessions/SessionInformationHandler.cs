/*
 * Handles session commands by deserializing a SessionBuiltContract2 from offset 0 of the payload
 * and recording a relation between its owner and guest user ids. Forwarding does nothing, and
 * queries return null.
 */
using System;
using SOLTADEX.Contracts;
using InformationHandling;
using PropertySerialization;
using App.Relations;

namespace Sessions
{
    /// <summary>
    /// 收到会话类别的指令的处理类。
    /// </summary>
    class SessionInformationHandler : IInformationHandler
    {
        private RelationIndex relationIndex;

        public void ForwardInformation(String cmdData, int length, byte[] vessel)
        {
        }

        public void HandleInformation(String cmdData, int length, byte[] vessel)
        {
            // A nonzero length returns without reading the payload; only length 0 is deserialized.
            if (length != 0)
            {
                return;
            }

            SessionBuiltContract2 contractData = Serializer.GetInstance().Deserialize<SessionBuiltContract2>(vessel, 0);
            this.relationIndex.AddRelation(contractData.OwnerUserID, contractData.GuestUserID);
        }

        public byte[] HandleQuery(String cmdData, int length, byte[] vessel)
        {
            return null;
        }
    }
}
