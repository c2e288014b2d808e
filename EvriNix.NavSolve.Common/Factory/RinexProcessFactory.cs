/*
 * Builds the list of RINEX acquisition processes selected by the flags in the settings' GetMode.
 */
using System.Collections.Generic;
using EvriNix.NavSolve.Common.DataModel;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.NavSolve.Common.Interface;
using EvriNix.NavSolve.Common.Processes;

namespace EvriNix.NavSolve.Common.Factory
{
    public static class RinexProcessFactory
    {
        public static IEnumerable<IRinexProcess> Create(ILog logger, RinexSettingsModel settingsModel, string inputRDFile)
        {
            List<IRinexProcess> retVal = new List<IRinexProcess>();

            // Each flag is tested on its own, so both processes can be returned, copy first; no
            // flag set gives an empty list.
            if ((settingsModel.GetMode & RinexGetMode.FromFolder) == RinexGetMode.FromFolder)
            {
                retVal.Add(new RinexCopyProcess(logger, settingsModel, false));
            }

            if ((settingsModel.GetMode & RinexGetMode.Autodownload) == RinexGetMode.Autodownload)
            {
                // The last argument is true only when no copy process was added: Autodownload
                // alone gives true, FromFolder|Autodownload gives false.
                retVal.Add(new RinexAutodownloadProcess(logger, settingsModel, inputRDFile, retVal.Count == 0));
            }
            return retVal;
        }
    }
}
