/*
 * Holds two settable string lists, for offline and online groupmates.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    public class Groupmates
    {
        /// <summary>
        /// Both lists stay null until a caller assigns them.
        /// </summary>
        public List<string> OfflineGroupmates { get; set; }

        public List<string> OnlineGroupmates { get; set; }
    }
}
