/*
 * Describes the outcome of a connect attempt: only Result is set by the constructor, while video
 * size, the control and output flags, machine type and the Tag string keep their defaults until
 * assigned.
 */
using SOLTADEX.Passive;
using SOLTADEX.Passive.Video;
using System.Drawing;

namespace SOLTADEX.Contracts
{
    public class ConnectResponseContract
    {
        public ConnectResponseContract()
        {
        }

        public ConnectResponseContract(ConnectResult result)
        {
            this.Result = result;
        }

        public ConnectResult Result { get; set; }

        public Size VideoSize { get; set; }

        public bool AllowControl { get; set; }

        public bool Output { get; set; }

        public MachineType MachineType { get; set; }

        public string Tag { get; set; }
    }

    public class ConnectResponseTag
    {
        public int ScreenCount { get; set; }


    }

}
