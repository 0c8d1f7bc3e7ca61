/*
 * Pairs a group ID string with a Work object and is marked Serializable for .NET runtime
 * serializers.
 */
using System;
using ESBasic;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class ResponseWorkContract
    {
        /// <summary>
        /// Leaves both fields null.
        /// </summary>
        public ResponseWorkContract()
        {
        }

        public ResponseWorkContract(string groupID, Work work)
        {
            this.groupID = groupID;
            // Keeps the reference passed in rather than a copy.
            this.work = work;
        }

        private string groupID;

        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }

        private Work work;

        public Work Work
        {
            get { return work; }
            set { work = value; }
        }

    }
}
