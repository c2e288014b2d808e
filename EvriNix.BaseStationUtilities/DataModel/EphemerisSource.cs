/*
 * Describes a RINEX source that supplies ephemeris data rather than station observations, stored
 * as a schema table and exposed through IRinexSource. Unlike a base station it keeps its own path
 * templates and file period instead of reading them from its service. It reports its satellite
 * system as Type and has no marker name or position.
 */
namespace EvriNix.BaseStationUtilities.DataModel
{
    using EvriNix.DatabaseFramework;

    [SchemaTable]
    public class EphemerisSource : BaseDatabaseObject, IRinexSource
    {
        /// <summary>
        /// User friendly name for the base station
        /// </summary>
        [SchemaColumn]
        public string Name { get; set; }

        // Additional columns//fields
        [SchemaColumn]
        public string RinexVersion { get; set; }

        [SchemaColumn]
        public string ReplacementPath { get; set; }
        
        [SchemaColumn]
        public string ReplacementPathRinex3 { get; set; }

        [SchemaColumn]    
        public string Filename { get; set; }


        [SchemaColumn]
        public RinexFilePeriod RinexFilePeriod { get; set; }

        [SchemaColumn]
        public string SatelliteSystem { get; set; }

        [SchemaColumn]
        public string Country { get; set; }

        [SchemaColumn]
        [SchemaOrderByHint(1, true)]
        public int Priority { get; set; }

        
        // Interface automatic properties

        public string Type { get
            {
                return SatelliteSystem;
            } 
        }

        public string MarkerName
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Get-only and not assigned by the constructor, so it keeps its default of null.
        /// </summary>
        public GlobalPosition Location { get; }

        [SchemaColumn]
        public RinexService Service { get; set; }

        public EphemerisSource()
        {
        }    
    }
}
