/*
 * Pairs an owner ID with a desktop index.
 */
using SOLTADEX.Contracts;

namespace SOLTADEX.Service4Web
{
    public class SendChangeOwnerDesktopIndexContract : IBaseContract
    {
        public string? OwnerID { get; set; } 

        public int DesktopIndex { get; set; } 
    }
}
