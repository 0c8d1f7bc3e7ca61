/*
 * Describes a chat group by its chat type, group ID, current member and other member IDs.
 */
using SOLTADEX.Contracts;
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    public class ChatGroupContract : IBaseContract
    {
        public ChatType ChatType { get; set; } 
        
        public string GroupID { get; set; } = null!; 
        public string CurrentMemberID { get; set; } = null!; 
        /// <summary>
        /// Starts as null despite its non-nullable type until a caller sets it.
        /// </summary>
        public List<string> OtherMemberIDs { get; set; } = null!; 
    }
}
