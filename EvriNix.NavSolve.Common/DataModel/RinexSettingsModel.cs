/*
 * Builds RINEX base station settings and decides the RinexGetMode flags in the constructor. Local
 * files count only for LocalFiles or Both: more than RinexFileLimit (256) throws
 * ArgumentException, and one or more sets FromFolder. AutoDownload or Both adds Autodownload.
 * RinexFiles is never null: any other option, or null files, gives an empty list. For Both with 3
 * files, GetMode becomes FromFolder | Autodownload, value 3.
 */
using EvriNix.NavSolve.Common.Enums;

namespace EvriNix.NavSolve.Common.DataModel;

public class RinexSettingsModel
{
    public static readonly int RinexFileLimit = 256; // Arbitrary, but we need to cap it for sanity's sake.

    public RinexGetMode GetMode { get; }
    public IEnumerable<string> RinexFiles { get; }
    public BaseStationOption BaseStationOption { get; }
    public int MaximumDistance { get; }
    public string WorkingFolder { get; set; }
    public Dictionary<string, bool> IncludeRinexFiles { get; set; }

    public RinexSettingsModel(IEnumerable<string> baseStationFiles, BaseStationOption baseStationOption, int maximumDistance, Dictionary<string, bool> includeRinexFiles)
    {
        // Starts at None so the steps below only add flags; LocalFiles with an empty list leaves
        // it None.
        GetMode = RinexGetMode.None;
        if (baseStationOption == BaseStationOption.LocalFiles || baseStationOption == BaseStationOption.Both)
        {
            if (baseStationFiles != null)
            {
                if (baseStationFiles.Count() < 0 || baseStationFiles.Count() > RinexFileLimit)
                {
                    throw new ArgumentException(string.Format("{0} base station files detected; Blended can only accept a maximum of {1} base station files.", baseStationFiles.Count(), RinexFileLimit));
                }

                RinexFiles = baseStationFiles;
                if (baseStationFiles.Count() > 0)
                {
                    GetMode |= RinexGetMode.FromFolder;
                }
            }
            else
            {
                RinexFiles = new List<string>();
            }
        }
        else
        {
            RinexFiles = new List<string>();
        }

        if (baseStationOption == BaseStationOption.AutoDownload || baseStationOption == BaseStationOption.Both)
        {
            GetMode |= RinexGetMode.Autodownload;
        }

        BaseStationOption = baseStationOption;
        MaximumDistance = maximumDistance;
        WorkingFolder = string.Empty;
        // Stored as passed, with no null check.
        IncludeRinexFiles = includeRinexFiles;
    }
}
