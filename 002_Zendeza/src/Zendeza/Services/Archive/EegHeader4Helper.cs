using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zendeza.Services.Archive
{
    /// <summary>
    /// Provides functionality to access file information stored in .EEG files with version 4 headers.
    /// </summary>
    public sealed class EegHeader4Helper
    {
        #region Constants

        /// <summary>
        /// The maximum number of video files.
        /// </summary>
        private const int MaximumNumberOfVideoFiles = 1024;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the video file numbers.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A collection containing the video file numbers.</returns>
        public List<int> ReadVideoFileNumbers(string filePath)
        {
            try
            {
                List<int> videoFileNumbers = new List<int>();

                // Get the offset for the video file section.
                long dataOffset = GetVideoSectionOffset(filePath);

                // Get the file numbers.
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // At most 1024 entries are read. A full table has no -1 marker, so the
                        // loop bound is what ends it.
                        for (int videoNumber = 0; videoNumber < MaximumNumberOfVideoFiles; videoNumber++)
                        {
                            // The video file number is stored after the video date section.
                            // Video Date is year (2-byte) + month (1-byte) + day (1-byte) + hours (1-byte) + minutes (1-byte) + seconds (1-byte) + 1-byte padding.
                            // This comes to 8 bytes after the data offset followed by the next video file.
                            reader.BaseStream.Position = dataOffset + (videoNumber * 16) + 8;
                            // Each entry is a 16-byte record with the number at byte 8, read as a
                            // little-endian Int32. For example, entry 2 is read from dataOffset +
                            // 40.
                            int videoFileNumber = reader.ReadInt32();

                            // The list is not necessarily filled. -1 indicates the
                            // end of the list.
                            if (videoFileNumber == -1)
                            {
                                break;
                            }

                            videoFileNumbers.Add(videoFileNumber);
                        }
                    }
                }

                return videoFileNumbers;
            }
            catch (Exception ex)
            {
                // Every failure, including a rejected name, size, version or signature, surfaces
                // here as InvalidDataException with the cause as the inner exception.
                throw new InvalidDataException($"Failed to read video file numbers for file '{filePath}'. See the inner exception for the cause of the error.", ex);
            }
        }

        /// <summary>
        /// Writes the video file numbers.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="videoFileNumbers">The video file numbers.</param>
        public void WriteVideoFileNumbers(string filePath, List<int> videoFileNumbers)
        {
            if (videoFileNumbers == null)
            {
                throw new ArgumentNullException("The video file numbers cannot be null.");
            }

            // An empty list returns before the file is opened, so the stored list stays as it is
            // and no marker is written.
            if (videoFileNumbers.Count == 0)
            {
                return;
            }

            if (videoFileNumbers.Count > MaximumNumberOfVideoFiles)
            {
                throw new ArgumentOutOfRangeException($"There cannot be more than {MaximumNumberOfVideoFiles} files.");
            }

            // This is called outside the try below, so its InvalidDataException reaches the caller
            // without a second wrapper.
            long dataOffset = GetVideoSectionOffset(filePath);

            try
            {
                // Overwrite the video file numbers.
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        // Declared as long so the offset arithmetic below stays in long.
                        long videoNumber = 0;
                        foreach (int videoFileNumber in videoFileNumbers)
                        {
                            // The video file number is stored after the video date section.
                            // Video Date is year (2-byte) + month (1-byte) + day (1-byte) + hours (1-byte) + minutes (1-byte) + seconds (1-byte) + 1-byte padding.
                            // This comes to 8 bytes after the data offset followed by the next video file.
                            writer.BaseStream.Position = dataOffset + (videoNumber * 16) + 8;
                            writer.Write(videoFileNumber);
                            videoNumber++;
                        }

                        // The list must be terminated with -1 if the list
                        // is not filled.
                        if (videoNumber < MaximumNumberOfVideoFiles)
                        {
                            // The marker goes into the record right after the last number written,
                            // and records past it are left as they were. For example, three
                            // numbers put -1 at dataOffset + 56.
                            writer.BaseStream.Position = dataOffset + (videoNumber * 16) + 8;
                            writer.Write(-1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException($"Failed to write video file numbers for file '{filePath}'. See the inner exception for the cause of the error.", ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the offset to the data section of the video information.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The offset to the video information.</returns>
        private long GetVideoSectionOffset(string filePath)
        {
            try
            {
                string extension = Path.GetExtension(filePath).ToLower();
                string fileName = Path.GetFileName(filePath).ToLower();

                // Only files that are called *EEG*.TRC are accepted.
                if (!fileName.Contains("eeg") || !extension.Contains("trc"))
                {
                    throw new InvalidOperationException("This function only accepts .TRC files.");
                }

                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // Check whether the file size is correct.
                        long size = reader.BaseStream.Length;
                        // 0x1800 is 6144 bytes, which covers every fixed header offset read below.
                        if (size < 0x1800)
                        {
                            throw new InvalidDataException("File is too small");
                        }

                        // Check whether version is at least 4.
                        reader.BaseStream.Position = 0xaf;
                        byte version = reader.ReadByte();
                        // The version byte at 0xAF must be 4 or higher.
                        if (version < 4)
                        {
                            throw new InvalidOperationException("This tool only works with .TRC file versions greater than 4.");
                        }

                        // Check whether MICMED is present at offset 0x160.
                        reader.BaseStream.Position = 0x160;
                        string micmed = Encoding.ASCII.GetString(reader.ReadBytes(8)).ToUpper();
                        // The check ignores case and accepts the marker anywhere within the 8
                        // bytes.
                        if (!micmed.Contains("MICMED"))
                        {
                            throw new InvalidDataException("The file does not appear to have been written by Zendeza (MICMED not found at offset 0x160).");
                        }

                        // The video offset is stored at byte 360.
                        reader.BaseStream.Position = 0x168;
                        // This is the Int32 directly after the 8-byte signature field (0x160 to
                        // 0x167). The entry offsets are added to it from the start of the file.
                        return reader.ReadInt32();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException($"Failed to get the video section offset for file '{filePath}'.", ex);
            }
        }

        #endregion
    }
}
