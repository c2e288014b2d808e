namespace EvriNix.BaseStationUtilities.DataModel
{
    /// <summary>
    /// Information extracted from the RINEXOBS file that will may be useful when determining whether to accept
    /// or reject a particular file. Note that all RINEX2 and RINEX3 files contain an APPROX POSITION XYZ field
    /// which is what this object will store.
    /// </summary>
    public class RinexObsFileHeader
    {
        /// <summary>
        /// The RINEX version
        /// </summary>
        public double RinexVersion { get; set; }
        /// <summary>
        /// RINEX ECEF X coordinate of antenna phase centre (metres)
        /// </summary>
        public double Approx_X { get; set; }

        /// <summary>
        /// RINEX ECEF Y coordinate of antenna phase centre (Metres)
        /// </summary>
        public double Approx_Y { get; set; }

        /// <summary>
        /// RINEX ECEF Z coordinate of antenna phase centre (Metres)
        /// </summary>
        public double Approx_Z { get; set; }

        /// <summary>
        /// RINEX Agency
        /// </summary>
        public string Agency { get; set; }
        
        /// <summary>
        /// RINEX Antenna
        /// </summary>
        public string Antenna { get; set; }

        /// <summary>
        /// RINEX Receiver
        /// </summary>
        public string Receiver { get; set; }

        /// <summary>
        /// Plain holder for the header values that are read; RinexVersion is numeric, e.g. 2.11 or
        /// 3.04.
        /// </summary>
        public RinexObsFileHeader(double rinexVersion, double approx_x, double approx_y, double approx_z, string agency, string antenna, string receiver)
        {
            RinexVersion = rinexVersion;
            Approx_X = approx_x;
            Approx_Y = approx_y;
            Approx_Z = approx_z;
            Agency = agency;
            Antenna = antenna;
            Receiver = receiver;
        }
  
    }
}
