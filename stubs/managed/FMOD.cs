// Stand-in for the FMOD Ex sound library wrapper (namespace FMOD; VERSION and DELAYTYPE_UTILITY are in
// the program's own src/FMOD/FMOD.cs). No audio engine: a sound only carries the real length of its
// file, which TagLibSharp reads.
using System;
using System.IO;
using System.Linq;

namespace FMOD
{
    public enum RESULT { OK, ERR_CHANNEL_STOLEN, ERR_FILE_NOTFOUND, ERR_FORMAT, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_UNINITIALIZED }

    public enum INITFLAG { NORMAL = 0x0 }

    public enum MODE { SOFTWARE = 0x40 }

    public enum TIMEUNIT { MS = 0x1 }

    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        bool initialised, released;

        // The FMOD Ex API level this stand-in follows (4.20.03).
        public RESULT getVersion(ref uint version)
        {
            version = 0x00042003;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT init(int maxchannels, INITFLAG flags, IntPtr extradriverdata)
        {
            if (released) return RESULT.ERR_INVALID_HANDLE;
            initialised = true;
            return RESULT.OK;
        }

        /// <summary>
        /// This stub only checks that the file exists and reads its length through TagLib, ignoring
        /// mode and loading no audio, whereas FMOD Ex's createSound opens the sound and decodes it
        /// as mode asks.
        /// </summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            if (released) return RESULT.ERR_INVALID_HANDLE;
            if (!initialised) return RESULT.ERR_UNINITIALIZED;
            if (!File.Exists(name)) return RESULT.ERR_FILE_NOTFOUND;
            try
            {
                using (TagLib.File f = TagLib.File.Create(name))
                    sound = new Sound(f is TagLib.Mpeg.AudioFile ? MpegLength(f) : (uint)f.Properties.Duration.TotalMilliseconds);
                return RESULT.OK;
            }
            catch (Exception)
            {
                return RESULT.ERR_FORMAT;
            }
        }

        // TagLibSharp 2.3 knows only the VBR "Xing" header and takes the bitrate of a CBR stream's
        // "Info" header frame (same layout, written by LAME and ffmpeg) for the whole stream.
        static uint MpegLength(TagLib.File f)
        {
            var h = (TagLib.Mpeg.AudioHeader)f.Properties.Codecs.First(c => c is TagLib.Mpeg.AudioHeader);
            long at = f.Find(TagLib.ByteVector.FromString("Info", TagLib.StringType.Latin1), f.InvariantStartPosition);
            if (h.XingHeader.Present || at < 0 || at > f.InvariantStartPosition + 64)
                return (uint)f.Properties.Duration.TotalMilliseconds;
            f.Seek(at + 4);
            var data = TagLib.ByteVector.FromString("Xing", TagLib.StringType.Latin1);
            data.Add(f.ReadBlock(12));
            var info = new TagLib.Mpeg.XingHeader(data);
            if (info.TotalFrames == 0) return (uint)f.Properties.Duration.TotalMilliseconds;
            int samples = h.AudioLayer == 1 ? 384 : h.AudioLayer == 3 && h.Version != TagLib.Mpeg.Version.Version1 ? 576 : 1152;
            return (uint)((ulong)info.TotalFrames * (ulong)samples * 1000 / (ulong)h.AudioSampleRate);
        }

        public RESULT close()
        {
            initialised = false;
            return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT release()
        {
            if (released) return RESULT.ERR_INVALID_HANDLE;
            released = true;
            return RESULT.OK;
        }
    }

    public class Sound
    {
        readonly uint lengthMs;
        bool released;

        internal Sound(uint lengthMs) { this.lengthMs = lengthMs; }

        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            if (released) return RESULT.ERR_INVALID_HANDLE;
            if (lengthtype != TIMEUNIT.MS) return RESULT.ERR_INVALID_PARAM;
            length = lengthMs;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (released) return RESULT.ERR_INVALID_HANDLE;
            released = true;
            return RESULT.OK;
        }
    }

    /// <summary>
    /// Empty in this stub, while FMOD Ex's Channel controls a playing sound (volume, pause,
    /// position).
    /// </summary>
    public class Channel
    {
    }
}
