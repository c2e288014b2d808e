using System;
using System.IO;

namespace EvriNix.NavSolve.Common.XPlatform
{
    /// <summary>
    /// Locations of the outside programs and of the base station database. All of them sit in the
    /// program's own folder, where the build puts them; the database file is created there on
    /// first use.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The processing engine.
        /// </summary>
        public static string Blended => Path.Combine(AppContext.BaseDirectory, "blended");

        /// <summary>
        /// The XCOM to GPS positions converter.
        /// </summary>
        public static string Xcom2Gps => Path.Combine(AppContext.BaseDirectory, "xcom2gps");

        /// <summary>
        /// The NCOM to CSV converter.
        /// </summary>
        public static string NcomToCsv => Path.Combine(AppContext.BaseDirectory, "ncom2csv");

        /// <summary>
        /// The base station database file.
        /// </summary>
        public static string BaseStationDatabase => Path.Combine(AppContext.BaseDirectory, "BaseStations.db");
    }
}
