/*
 * Identifies a list of views by ID within one destination.
 */
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    public class WhiteBoardViewsContract : IBaseContract
    {
        public string? DestID { get; set; } 

        public List<string>? ViewIDs { get; set; } 
    }
}
