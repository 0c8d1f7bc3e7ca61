/*
 * Bundles a MultimediaDeviceType, an integer command type and a raw byte payload; the constructor
 * stores the array reference as given, so later changes to that array show through Command.
 */
using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    public class CommandOrQueryContract
    {
        public CommandOrQueryContract()
        {
        }

        public CommandOrQueryContract(MultimediaDeviceType multimediaDeviceType, int commandType, byte[] command)
        {
            this.MultimediaDeviceType = multimediaDeviceType;
            this.CommandType = commandType;
            this.Command = command;
        }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public int CommandType { get; set; }

        public byte[] Command { get; set; }

    }
}
