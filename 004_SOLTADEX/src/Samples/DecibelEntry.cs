using System;

using SOLTADEX.Passive.Audio;

namespace Samples {
    internal class DecibelEntry : System.IComparable<DecibelEntry> {
        public string UserId;

        public byte[] Payload;

        public int Decibel;

        public DecibelEntry(string userId, byte[] payload, int decibel) {
            UserId = userId;
            Payload = payload;
            Decibel = decibel;
        }

        public int CompareTo(DecibelEntry other) {
            // Negated difference sorts in descending order, so the loudest user comes first.
            return (Decibel - other.Decibel) * -1;
        }

        public UserDecibel ToUserDecibel() {
            return new UserDecibel() { Decibel = Decibel, UserID = UserId };
        }
    }
}
