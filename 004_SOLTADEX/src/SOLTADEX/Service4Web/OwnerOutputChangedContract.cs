/*
 * Pairs an owner ID with an OwnerOutput flag as settable data.
 */
namespace SOLTADEX.Service4Web
{
    public class OwnerOutputChangedContract : IBaseContract
    {
        /// <summary>
        /// This is the only constructor declared, so creating an instance needs both values.
        /// </summary>
        public OwnerOutputChangedContract(string ownerID, bool ownerOutput)
        {
            this.OwnerID = ownerID;
            this.OwnerOutput = ownerOutput;
        }

        public string OwnerID { get; set; }

        public bool OwnerOutput { get; set; }
    }
}
