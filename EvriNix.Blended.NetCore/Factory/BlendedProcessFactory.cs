using EvriNix.Blended.NetCore.DataModel;
using EvriNix.Blended.NetCore.Enums;
using EvriNix.Blended.NetCore.Interface;
using EvriNix.Blended.NetCore.Processes;

namespace EvriNix.Blended.NetCore.Factory
{
    public static class BlendedProcessFactory
    {
        /// <summary>
        /// Passive gives the XCOM process, which needs no settings; offline gives the processing run.
        /// </summary>
        public static IBlendedProcess Create(BlendedMode mode, string blendedPath, string inputRDFile, BlendedSettingsModel settings)
        {
            if (mode == BlendedMode.Passive)
            {
                return new BlendedXCOMProcess(blendedPath, inputRDFile);
            }
            return new BlendedOfflineProcess(blendedPath, inputRDFile, settings);
        }
    }
}
