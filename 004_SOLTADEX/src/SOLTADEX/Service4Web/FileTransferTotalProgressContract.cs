/*
 * Carries an owner ID, a list of file names, a NewFileIndex integer and an IsDownload flag; the
 * list stays null unless a caller sets it.
 */
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    public class FileTransferTotalProgressContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public List<string> TransferFiles { get; set; }
        public int NewFileIndex { get; set; }
        public bool IsDownload { get; set; }
    }
}
