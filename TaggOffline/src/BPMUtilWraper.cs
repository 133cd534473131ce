using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TaggOffline
{
    /// <summary>
    /// Keeps one native BPMUtil handle, created in the constructor and passed to every native call.
    /// It is destroyed once: by DestroyBPMUtil, or else by the finalizer.
    /// </summary>
    class BPMUtilWraper
    {
        [DllImport("BPMUtil.dll")]
        static extern private IntPtr CreateBPMUtil();

        [DllImport("BPMUtil.dll")]
        static extern private IntPtr DestroyBPMUtil(IntPtr bpm);

        [DllImport("BPMUtil.dll")]
        static extern private float GetBPMValue(IntPtr bpm, string filename);

        [DllImport("BPMUtil.dll")]
        static extern private IntPtr GetBPMUtilError(IntPtr bpm);

        private IntPtr bpmUtil = IntPtr.Zero;

        public BPMUtilWraper()
        {
            bpmUtil = CreateBPMUtil();
        }

        ~BPMUtilWraper()
        {
            DestroyBPMUtil(bpmUtil);
        }

        public void DestroyBPMUtil()
        {
            DestroyBPMUtil(bpmUtil);
            bpmUtil = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        public string GetBPMUtilError()
        {
            // The text stays owned by the library, so it is copied and not freed.
            return Marshal.PtrToStringAnsi(GetBPMUtilError(bpmUtil));
        }

        public float GetBPMValue(string filename)
        {
            // Any managed exception from the native call gives 0, so a failed read and a zero
            // tempo look the same to callers.
            try
            {
                return GetBPMValue(bpmUtil, filename);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
    }
}
