/*
 * Reads the whole file into memory, skips a leading ID3v2 tag, then walks the bytes looking for
 * MPEG audio frame headers. Each valid header adds its frame's play time and jumps past the frame,
 * and any other byte is stepped over one at a time. Itunes, separately, reports whether the iTunes
 * COM application object can be created.
 */
using System;
using System.IO;

namespace MP3Class.TaggOffline.Common
{
    /// <summary>
    /// Duration of an mp3 file, summed over its MPEG audio frames.
    /// </summary>
    public class Mp3Class
    {
        // Kbit/s by bitrate index: MPEG-1 layers I, II, III, then MPEG-2/2.5 layer I, layers II and III.
        private static readonly int[][] bitrates = {
            new int[] { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            new int[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            new int[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            new int[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            new int[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 } };
        private string filePath;

        public Mp3Class(string FilePath)
        {
            filePath = FilePath;
        }

        /// <summary>
        /// Returns the duration in milliseconds.
        /// </summary>
        public int GetDuration()
        {
            byte[] data = File.ReadAllBytes(filePath);
            long pos = 0;
            // The ID3v2 size in bytes 6 to 9 holds 7 bits per byte, and the 10-byte tag header is
            // added to it: bytes 0,0,2,1 give 2<<7|1 = 257, so frames are sought from offset 267.
            if (data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
                pos = 10 + (data[6] << 21 | data[7] << 14 | data[8] << 7 | data[9]);
            double ms = 0;
            while (pos + 4 <= data.Length)
            {
                int version = (data[pos + 1] >> 3) & 3, layer = (data[pos + 1] >> 1) & 3;
                int bitrateIndex = data[pos + 2] >> 4, rateIndex = (data[pos + 2] >> 2) & 3;
                // A header needs the 11 sync bits and no reserved version, layer or rate field,
                // and it must not use bitrate index 0 or 15; on any miss the scan moves one byte
                // and tries again.
                if (data[pos] != 0xFF || (data[pos + 1] & 0xE0) != 0xE0 || version == 1 || layer == 0 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
                {
                    pos++;
                    continue;
                }
                // The base rates are halved for MPEG-2 (version 2) and quartered for MPEG-2.5
                // (version 0): rate index 0 with version 2 gives 22050.
                int sampleRate = new int[] { 44100, 48000, 32000 }[rateIndex] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                int bitrate = 1000 * bitrates[version == 3 ? 3 - layer : layer == 3 ? 3 : 4][bitrateIndex];
                int samples = layer == 3 ? 384 : (layer == 1 && version != 3) ? 576 : 1152;
                int padding = (data[pos + 2] >> 1) & 1;
                pos += layer == 3 ? (12 * bitrate / sampleRate + padding) * 4 : samples / 8 * bitrate / sampleRate + padding;
                // At 44100 Hz a 1152-sample frame adds about 26.12 ms; the sum is truncated to an
                // int only on return.
                ms += samples * 1000.0 / sampleRate;
            }
            return (int)ms;
        }
    }

    /// <summary>
    /// Tells whether iTunes is installed, by creating its application object.
    /// </summary>
    public class Itunes
    {
        public bool IsiTunesAvailable()
        {
            try
            {
                // Any exception while creating the object, such as a missing COM registration,
                // yields false.
                iTunesLib.iTunesApp app = new iTunesLib.iTunesAppClass();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
