/*
 * Read-only description of a RINEX data source: its name, file naming, replacement paths, country,
 * marker name, position and owning service.
 */
namespace EvriNix.BaseStationUtilities.DataModel
{
    public interface IRinexSource
    { 
        string RinexVersion { get; }
        string Name { get; }
        string Filename { get; }
        string Type { get; }
        string ReplacementPath { get; }
        string ReplacementPathRinex3 { get; }
        string Country { get; }
        string MarkerName { get; }
        GlobalPosition Location { get; }
        RinexService Service { get; }
    }
}
