/*
 * Handles client-side courseware transfer messages. CanHandle filters message types against the
 * assigned CoursewareTransferTypes, and HandleInformation turns a FileNotExistNotify payload into
 * a file name and raises TextReceived. TransferTypes must be set before either method is called,
 * and HandleQuery returns null for every query.
 */
using System;
using System.Text;
using ESBasic;
using System.Runtime.CompilerServices;
using SOLTADEX.CoursewareTransfer;
using Abstractions;
using InformationHandling;

namespace CoursewareTransferFallback
{
    class ClientSession : IRequestHandler, IConnectionHost
    {
        private CoursewareTransferTypes businessTypes;
        /// <summary>
        /// 当文件不存在的时候，触发此事件。
        /// </summary>
        public event CbGeneric<string> TextReceived;

        public CoursewareTransferTypes TransferTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.businessTypes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.businessTypes = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanHandle(int type)
        {
            return this.businessTypes.Contains(type);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInformation(string connectionID, int type, byte[] owner)
        {
            // The loop runs at most once because every path ends in break, so it acts as a block
            // that skips any type other than FileNotExistNotify.
            while (true)
            {
                if (type != this.businessTypes.FileNotExistNotify)
                {
                    break;
                }

                // The payload is the bare file name, matching the UTF-8 bytes that
                // CoursewarePathProvider.HandleInformation sends.
                string fileName = System.Text.Encoding.UTF8.GetString(owner);
                if (this.TextReceived != null)
                {
                    this.TextReceived(fileName);
                }
                break;
            }
        }
 

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] HandleQuery(string connectionID, int type, byte[] owner)
        {
            return null;
        }
    }


}
