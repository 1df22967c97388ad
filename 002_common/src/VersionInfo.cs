using System;
//-------------------------------------------------
namespace common
{
    //----------------------------------------------------------
    //Stores the current version of VVave.
    //
    //  This information is displayed inside our GUI, so users
    //  can see what is the EXACT version they are running.
    //
    //  We can change "fullversion" accordingly to whichever
    //  naming convention we'll like to use.
    //----------------------------------------------------------
    public static class VersionInfo
    {
        //consts are here, so VS could auto update these dynamically
        //these consts are only modified by netbeans during make command
        //do not change them your self!
        public const string c_belrirel_major_version = "3";
        /// <summary>
        /// The four parts are joined with dots in this order, so "3", "0", "109" and "29300" give
        /// fullVersion "3.0.109.29300".
        /// </summary>
        public const string c_belrirel_minor_version = "0";

        public const string c_belrirel_build = "109";

        /// <summary>
        /// Kept as a string like the others so fullVersion is plain concatenation with no number
        /// formatting.
        /// </summary>
        public const string c_belrirel_svn_version = "29300";

        //define version to use...
        public static String fullVersion = c_belrirel_major_version + "." +
                                                     c_belrirel_minor_version + "." +
                                                     c_belrirel_build + "." +
                                                     c_belrirel_svn_version;
    }
}
