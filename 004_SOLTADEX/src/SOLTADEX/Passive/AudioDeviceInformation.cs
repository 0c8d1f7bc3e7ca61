/*
 * Serializable record of a device's index, name and description; its text form is index and name
 * joined by a space, e.g. "2 Mic".
 */
using System;

namespace SOLTADEX.Passive
{
    [Serializable]
    public class AudioDeviceInformation
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
        public override string ToString()
        {
            return $"{Index} {Name}";
        }
    }
}
