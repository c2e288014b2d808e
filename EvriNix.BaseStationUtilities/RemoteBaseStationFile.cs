/*
 * Describes one file a base station offers for a given time and derives its remote name and paths
 * from the station's templates. PathFormatter fills in the name, year, day of year, hour and
 * country. The RINEX version, or failing that a comparison with the service's short template,
 * picks between the RINEX 2 and RINEX 3 path templates. The OverrideFilename methods bypass the
 * templates.
 */
using EvriNix.BaseStationUtilities.DataModel;
using System;

namespace EvriNix.BaseStationUtilities
{
    public class RemoteBaseStationFile
    {
        public RemoteBaseStationFile(IRinexSource baseStation, DateTime date, string type = null)
        {
            BaseStation = baseStation;
            DateOfData = date;
            // Without an explicit type, the station's own type fills the "<type>" placeholder.
            Type = type != null ? type : baseStation.Type;
        }

        public string GetFilename()
        {
            if (string.IsNullOrEmpty(overrideFilename))
            {
                return PathFormatter.ReplaceStrings(BaseStation.Filename.Replace("<type>", Type), BaseStation.Name, Year, DayOfYear, HourOfDay, BaseStation.Country);
            }
            return overrideFilename;
        }

        /// <summary>
        /// RINEX 2 filenames get "&lt;type&gt;" replaced before formatting and use ReplacementPath;
        /// RINEX 3 filenames are used as given with ReplacementPathRinex3. An overridden filename
        /// is joined to overrideDirectory, which stays null after only the one-argument
        /// OverrideFilename; with RemoteFileSystem that leaves just the filename.
        /// </summary>
        public string PathToFile(IFileSystem fileSystem)
        {
            if (string.IsNullOrEmpty(overrideFilename))
            {
                bool isRinex2;
                if (string.IsNullOrEmpty(BaseStation.RinexVersion))
                {
                    isRinex2 = BaseStation.Filename == BaseStation.Service.FilenameTemplateShort;
                }
                else
                {
                    isRinex2 = BaseStation.RinexVersion == "2.11";
                }

                string baseFilename = isRinex2 ? BaseStation.Filename.Replace("<type>", Type) : BaseStation.Filename;
                string basePath = isRinex2 ? BaseStation.ReplacementPath : BaseStation.ReplacementPathRinex3;

                return PathFormatter.ReplaceStrings(fileSystem.CombinePaths(basePath, baseFilename), BaseStation.Name, Year, DayOfYear, HourOfDay, BaseStation.Country);
            }
            return fileSystem.CombinePaths(overrideDirectory, overrideFilename);
        }

        /// <summary>
        /// Depends only on overrideDirectory, so the one-argument OverrideFilename leaves this
        /// result template-based.
        /// </summary>
        public string PathOnly()
        {
            if (string.IsNullOrEmpty(overrideDirectory))
            {
                // As in PathToFile, without a stated version the template decides.
                return PathFormatter.ReplaceStrings(
                    (string.IsNullOrEmpty(BaseStation.RinexVersion) ? BaseStation.Filename == BaseStation.Service.FilenameTemplateShort : BaseStation.RinexVersion == "2.11") ?
                        BaseStation.ReplacementPath :
                        BaseStation.ReplacementPathRinex3,
                    BaseStation.Name, Year, DayOfYear, HourOfDay, BaseStation.Country);
            }
            return overrideDirectory;
        }

        public long FileSize { get; internal set; }

        public DateTime DateOfData { get; }
        public IRinexSource BaseStation { get; private set; } = null;
        private string Year => DateOfData.Year.ToString();
        /// <summary>
        /// Not zero-padded: day 32 of the year gives "32".
        /// </summary>
        private string DayOfYear => DateOfData.DayOfYear.ToString();
        private int HourOfDay => DateOfData.Hour;

        public string Type { get; set; }


        public void OverrideFilename(string directory, string filename)
        {
            overrideDirectory = directory;

            // Keeps a trailing slash so the stored directory can be joined directly.
            if (!directory.EndsWith("/"))
            {
                overrideDirectory += "/";
            }

            overrideFilename = filename;
        }

        public void OverrideFilename(string filename)
        {
            overrideFilename = filename;
        }

        private string overrideDirectory;
        private string overrideFilename = null;
    }
}
