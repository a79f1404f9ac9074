using CNH = CNHVoyager2;

namespace TorraNor.FODDs.vyg2FOD.COMInterop
{
    static class Utils
    {
        /// <summary>
        /// A new card object of the display's card library.
        /// </summary>
        internal static CNH.ICNHV2Card CreateCardObject()
        {
            return new CNH.CNHV2Card();
        }
    }
}
