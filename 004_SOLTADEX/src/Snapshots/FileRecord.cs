/*
 * Holds a file's name, size and chunk offset as three independent mutable values.
 */
using System;
using Bounds;

namespace Snapshots
{
    class FileRecord
    {
        private String fileName;
        private UInt64 fileSize;
        private UInt64 chunkOffset;

        /// <summary>
        /// Stores the three values as given with no checks; size and offset are UInt64, so neither
        /// can be negative, but nothing ties the offset to the size.
        /// </summary>
        public FileRecord(String fileName, UInt64 fileSize, UInt64 chunkOffset)
        {
            this.fileName = fileName;
            this.fileSize = fileSize;
            this.chunkOffset = chunkOffset;
        }
        
    
        
        public String GetFileName() { return this.fileName; }

        public void SetFileName(String value) { this.fileName = value; }

        
        public UInt64 GetFileSize() { return this.fileSize; }

        public void SetFileSize(UInt64 value) { this.fileSize = value; }

        
        public UInt64 GetChunkOffset() { return this.chunkOffset; }

        public void SetChunkOffset(UInt64 value) { this.chunkOffset = value; }
    }
}
