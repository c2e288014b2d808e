/*
 * Holds the batch-process settings as read from XML, plus the measurement and setting items they
 * contain. Several settings are exposed under two property names that read and write one backing
 * field, so either name gives the same value. Setting the process type or the config file option
 * raises a change event, and the RINEX include list is turned into a lookup by type on each read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EvriNix.NavSolve.Common.Enums;
using EvriNix.Blended.NetCore.Enums;

namespace EvriNix.NavSolve.Common.DataModel
{
    public class BPMeasurementItem
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string EvriNixName { get; set; }

        public String ShortName { get; set; }
        public String LegacyName { get; set; }
        /// <summary>
        /// The parameterless constructor lets XmlSerializer build the items of the
        /// ExportMeasurements list in BatchProcessSettingsDM.
        /// </summary>
        public BPMeasurementItem() { }
        public BPMeasurementItem(string name, string unit, string evrinixName, string shortName, string legacyName, string displayName)
        {
            Name = name;
            Unit = unit;
            this.EvriNixName = evrinixName;
            ShortName = shortName;
            LegacyName = legacyName;
            DisplayName = displayName;
        }
    }

    public class BatchProcessSettingItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public BatchProcessSettingItem(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
    public class BatchProcessSettingsDM
    {
        /// <summary>
        /// Starts empty rather than null, like the other lists in this class.
        /// </summary>
        public List<string> BaseStationFileList { get; set; } = new List<string>();

        #region cfgFile
        /// <summary>
        /// Both change events start with an empty handler, so the setters can raise them with no
        /// subscribers and without a null check.
        /// </summary>
        public event Action<CfgFileOption> IsExtractConfigChanged = (cfgFileOption) => { };

        public BlendedProcessEnum _BlendedProcessType;
        private CfgFileOption _cfgFileOption;

        /// <summary>
        /// BlendedProcessType and ProcessType share _BlendedProcessType; setting either raises
        /// IsBlendedProcessEnumChanged with the new value, even when it equals the old one.
        /// </summary>
        public BlendedProcessEnum BlendedProcessType
        {
            get => this._BlendedProcessType;
            set
            {
                this._BlendedProcessType = value;
                this.IsBlendedProcessEnumChanged(value);
            }
        }

        public BlendedProcessEnum ProcessType
        {
            get => this._BlendedProcessType;
            set
            {
                this._BlendedProcessType = value;
                this.IsBlendedProcessEnumChanged(value);
            }
        }
        /// <summary>
        /// ConfigFileOption and CfgFileOption share _cfgFileOption, and both raise
        /// IsExtractConfigChanged on every set.
        /// </summary>
        public CfgFileOption ConfigFileOption
        {
            get => this._cfgFileOption;
            set
            {
                this._cfgFileOption = value;
                this.IsExtractConfigChanged(value);
            }
        }

        public CfgFileOption CfgFileOption
        {
            get => this._cfgFileOption;
            set
            {
                this._cfgFileOption = value;
                this.IsExtractConfigChanged(value);
            }
        }

        public string ConfigFilePath { get; set; }
        #endregion
        public bool EnableSmoothing { get; set; }
        public bool OutputMCom { get; set; }
        #region clean up
        public event Action<BlendedProcessEnum> IsBlendedProcessEnumChanged = (blendedProcessEnum) => { };

        private bool _CleanUp;
        /// <summary>
        /// CleanUp and CleanFolders are two names for _CleanUp, so setting one changes the other.
        /// </summary>
        public bool CleanUp { get => this._CleanUp; set => this._CleanUp = value; }
        public bool CleanFolders { get => this._CleanUp; set => this._CleanUp = value; }
        #endregion

        #region basestation
        public string BaseStationFolder { get; set; }
        public int MaximumDistance { get; set; }

        public BaseStationOption SelectedBaseStationOption { get; set; }
        #endregion


        #region export
        /// <summary>
        /// Not serialized; built fresh from IncludeRinexFiles on every read, so changes made to the
        /// returned dictionary are lost.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, bool> DictIncludeRinexFiles
        {
            get
            {
                Dictionary<string, bool> retVal = new Dictionary<string, bool>();
                if (this.IncludeRinexFiles != null && this.IncludeRinexFiles.Count > 0)
                {
                    foreach (var item in this.IncludeRinexFiles)
                    {
                        // Entries with a null or empty Type are skipped; keys are upper-cased, and
                        // a later entry replaces an earlier one with the same key, e.g. obs=true
                        // followed by OBS=false gives OBS=false.
                        if (!String.IsNullOrEmpty(item.Type))
                        {
                            var key = item.Type.ToUpper();
                            if (retVal.ContainsKey(key))
                            {
                                retVal.Remove(key);
                            }

                            retVal.Add(key, item.Include);
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// TimeFormat and ExportTimeFormat both read and write _timeFormat.
        /// </summary>
        public String TimeFormat
        {
            get { return this._timeFormat; }
            set { this._timeFormat = value; }
        }

        public String ExportTimeFormat
        {
            get { return this._timeFormat; }
            set { this._timeFormat = value; }
        }
        public int ExportDataRate { get; set; }
        public Boolean Interpolate { get; set; }
        public ExportFileType FileType { get; set; }
        public WriteStatus WriteStatus { get; set; }
        public WriteInvalid WriteInvalid { get; set; }
        public Headings Headings { get; set; }
        public Boolean IsExportToMain { get; set; }
        public ExportOn ExportOn { get; set; }
        public Boolean IsExportToAuto { get; set; }
        public Boolean IsExportToTrigger { get; set; }
        public StartAutoOn StartAutoOn { get; set; }
        public StopAutoOn StopAutoOn { get; set; }
        public Boolean TiggerOnCamera { get; set; }
        public Boolean TiggerOnRise { get; set; }
        public Boolean TiggerOnFall { get; set; }
        private string _timeFormat;

        public List<IncludeRinexFile> IncludeRinexFiles { get; set; } = new List<IncludeRinexFile>();

        public List<BPMeasurementItem> ExportMeasurements { get; set; } = new List<BPMeasurementItem>();
        #endregion

    }
}
