namespace FMOD
{
    // ==================================================================================================
    // FMOD version number.  Check this if you are using the DLL so you can be sure the headers matches
    // what is in the DLL.
    // ==================================================================================================
    public class VERSION
    {
        /// <summary>
        /// Hex-encoded FMOD Ex header version. It should match the loaded fmodex library.
        /// </summary>
        public const int number = 0x00042003;
        public const string dll = "fmodex";
    }


    public class DELAYTYPE_UTILITY
    {
        /// <summary>
        /// Adds two 64-bit values held as hi/lo 32-bit halves. The carry is 1 when the low sum
        /// wraps below lo1.
        /// </summary>
        void FMOD_64BIT_ADD(ref uint hi1, ref uint lo1, uint hi2, uint lo2) {hi1 += (uint)((hi2) + ((lo1 + lo2) < lo1 ? 1 : 0)); lo1 += lo2;}
        /// <summary>
        /// The borrow is 1 when the low difference wraps above lo1.
        /// </summary>
        void FMOD_64BIT_SUB(ref uint hi1, ref uint lo1, uint hi2, uint lo2) {hi1 -= (uint)((hi2) + ((lo1 - lo2) > lo1 ? 1 : 0)); lo1 -= lo2;}
    }
}
