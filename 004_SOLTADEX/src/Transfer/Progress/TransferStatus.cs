/*
 * Holds a progress snapshot for one transfer: a text message plus the bytes done and the bytes
 * total. Each value is read and written through a plain get/set pair with no checks, so nothing
 * keeps bytes done at or below bytes total.
 */
namespace Transfer.Progress
{
    using System;
    using System.Runtime.CompilerServices;

    internal class TransferStatus
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetMessage()
        {
            return this.message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetMessage(string value)
        {
            this.message = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ulong GetBytesDone()
        {
            return this.bytesDone;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetBytesDone(ulong value)
        {
            this.bytesDone = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ulong GetBytesTotal()
        {
            return this.bytesTotal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetBytesTotal(ulong value)
        {
            this.bytesTotal = value;
        }

        private string message;

        private ulong bytesDone;

        /// <summary>
        /// Unsigned, so it cannot go negative; a caller working out done divided by total must
        /// guard against a total of zero.
        /// </summary>
        private ulong bytesTotal;
    }
}
