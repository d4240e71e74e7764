using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Holds one file's bytes and its chunked upload progress.
    /// </summary>
    public class FileUpload
    {
        private string _fileExtention = "jpg";
        /// <summary>
        /// Each instance gets a fresh GUID name, so uploads left unnamed do not share a file name.
        /// </summary>
        private string _fileName = Guid.NewGuid().ToString();
        private List<Byte> _bytesToUpload = new List<byte>();
        private int _uploadId;
        private int _currentChunk;
        /// <summary>
        /// 46080 is 45 × 1024. For example, 100,000 bytes uploads as two full chunks plus one chunk
        /// of 7,840.
        /// </summary>
        private int _chunkSize = 46080;

        public string FileExtention
        {
            get { return _fileExtention; }
            set { _fileExtention = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public List<byte> BytesToUpload
        {
            get { return _bytesToUpload; }
            set { _bytesToUpload = value; }
        }

        /// <summary>
        /// Total bytes to be transferred for this upload
        /// </summary>
        public int TotalBytes { get { return BytesToUpload.Count; } }

        /// <summary>
        /// id of the current upload
        /// </summary>
        public int UploadId
        {
            get { return _uploadId; }
            set { _uploadId = value; }
        }

        /// <summary>
        /// The sequence number of the most recent chunk uploaded
        /// </summary>
        public int CurrentChunk
        {
            get { return _currentChunk; }
            set { _currentChunk = value; }
        }

        /// <summary>
        /// The amount of bytes to be sent by each chunk during upload
        /// </summary>
        public int ChunkSize { get { return _chunkSize; } set { _chunkSize = value; } }
    }
}
