/*
 * Wraps BPMUtilWraper calls so that failures turn into default results, and writes a tempo back
 * into an MP3's ID3v2 tag. GetBPMValue and GetBPMUtilError each build a fresh wrapper per call and
 * return 0 or an empty string when it throws.
 */
using System;
using ID3.MP3ID3TAG;
using MP3Class;
using ID3.ID3v2Frames.TextFrames;
namespace TaggOffline.BPM
{
    public class BPMInfo
    {
        public float GetBPMValue(string FilePath)
        {
            float output = 0;
            try
            {

                BPMUtilWraper BPMUti = new BPMUtilWraper();
                output=BPMUti.GetBPMValue(FilePath);
                BPMUti = null; 
            }
            catch (Exception) { }
            return output;
        }
        public string GetBPMUtilError()
        {
            string error = "";
            try
            {
                BPMUtilWraper BPMUti = new BPMUtilWraper();
                error = BPMUti.GetBPMUtilError();
                BPMUti = null;
            }
            catch (Exception) { }
            return error;
        }
        public static void UpdateBPM(string type, ID3Info tagInfo, float bpm)
        {
                try
                {
                    // Only .mp3 files are tagged; other types are ignored. The TBPM frame stores
                    // bpm.ToString() in the current culture, so 120.5 becomes "120,5" under fr-FR.
                    // Text that is not ASCII switches the frame to Unicode.
                    if (type == ".mp3")
                    {
                                TextEncodings coding = TextEncodings.ISO88591;
                                if (Program.IsAscii(bpm.ToString()))
                                    coding = TextEncodings.ISO88591;
                                else
                                    coding = TextEncodings.Unicode;
                                tagInfo.ID3v2Info.TextFrames.Add(new TextFrame("TBPM", FrameFlags.None, bpm.ToString(), coding, 2));
                    tagInfo.ID3v2Info.HaveTag = true;
                    tagInfo.ID3v2Info.Save();
                    }
                    
                }
                catch (Exception ex) { Logger.Log(ex.Message); }
            
        }

    }
}
