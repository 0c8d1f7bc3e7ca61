/*
 * Data holder for one package in a file transfer: a project id, a one-byte index, a data buffer
 * and a package type, each behind a get/set property with no checks. The [Serializable] attribute
 * lets runtime serializers that honour it write its private fields.
 */
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    [Serializable]
    public class FilePackage
    {
        private string projectId;
        /// <summary>
        /// As a byte, the index ranges from 0 to 255, so index alone can tell apart at most 256
        /// packages.
        /// </summary>
        private byte index;
        private byte[] data;
        private PackageType packageType;

        public string ProjectID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.projectId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.projectId = value;
            }
        }

        public byte Index
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.index;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.index = value;
            }
        }

        public byte[] Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.data;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Stores the caller's array reference, not a copy, so later changes to that array
                // show through Data.
                this.data = value;
            }
        }

        public PackageType PackageType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.packageType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.packageType = value;
            }
        }
    }
}
