using EvriNix.Blended.NetCore.DataModel;
using EvriNix.Blended.NetCore.Enums;

namespace EvriNix.Blended.NetCore.Processes
{
    /// <summary>
    /// The main processing run. The tool writes its NCOM files ("fwd.ncom" for the forwards run,
    /// "comb.ncom" for the combined run) into the subfolder of the working folder named after the
    /// input (InputRDFileNameUnique when set, else the RD's file name) with its dots made
    /// underscores, so that the subfolder never takes the name of the RD copy beside it.
    /// </summary>
    internal class BlendedOfflineProcess : AbstractBlendedProcess
    {
        private BlendedSettingsModel Settings { get; }

        /// <summary>
        /// Name of the configuration file in the working folder passed to the tool; empty when the
        /// tool reads the configuration from the RD or the device files.
        /// </summary>
        private string ConfigFile { get; set; } = string.Empty;

        private string Prefix => (string.IsNullOrEmpty(InputRDFileNameUnique) ? Path.GetFileName(InputRDFile) : InputRDFileNameUnique).Replace('.', '_');

        private bool Forwards => Settings.ProcessType == BlendedProcessEnum.Simulated || Settings.ProcessType == BlendedProcessEnum.SimulatednCombined;

        private bool Combined => Settings.ProcessType == BlendedProcessEnum.Combined || Settings.ProcessType == BlendedProcessEnum.SimulatednCombined;

        internal BlendedOfflineProcess(string blendedPath, string inputRDFile, BlendedSettingsModel settings) : base(blendedPath, inputRDFile)
        {
            Settings = settings;
        }

        /// <summary>
        /// Puts the configuration in the working folder: a copy of ConfigFilePath, or the device
        /// files found beside the RD. With GxIx the configuration used gets the GxIx options; where
        /// no file is given it is first exported from the RD.
        /// </summary>
        protected override bool Preprocess(CancellationToken cancelToken)
        {
            ConfigFile = string.Empty;
            try
            {
                if (Settings.CfgFileOption == CfgFileOption.File)
                {
                    ConfigFile = Path.GetFileName(Settings.ConfigFilePath);
                    File.Copy(Settings.ConfigFilePath, Path.Combine(CurrentWorkingFolder, ConfigFile), true);
                }
                else if (Settings.CfgFileOption == CfgFileOption.Device)
                {
                    foreach (var extension in ConfigFileExtensions)
                    {
                        string deviceFile = Path.ChangeExtension(InputRDFile, extension);
                        if (File.Exists(deviceFile) && Path.GetFullPath(deviceFile) != Path.GetFullPath(Path.Combine(CurrentWorkingFolder, Path.GetFileName(deviceFile))))
                        {
                            File.Copy(deviceFile, Path.Combine(CurrentWorkingFolder, Path.GetFileName(deviceFile)), true);
                        }
                    }
                }
                Directory.CreateDirectory(Path.Combine(CurrentWorkingFolder, Prefix));
            }
            catch (Exception ex)
            {
                this.Error = ex.Message;
                return false;
            }

            if (Settings.EnableGxIx)
            {
                if (string.IsNullOrEmpty(ConfigFile))
                {
                    using (var export = new BlendedConfigExportProcess(BlendedPath, InputRDFile))
                    {
                        export.LogReceived += (process, logLevel, message) => Log(logLevel, "{0}", message);
                        export.CurrentWorkingFolder = CurrentWorkingFolder;
                        string error = string.Empty;
                        if (!export.Run(cancelToken) || !export.CheckOutputFiles(out error))
                        {
                            this.Error = string.IsNullOrEmpty(export.Error) ? error : export.Error;
                            return false;
                        }
                        ConfigFile = Path.GetFileName(export.OutputFiles.First());
                    }
                }
                if (!AddGxIxOptions(Path.Combine(CurrentWorkingFolder, ConfigFile)))
                {
                    this.Error = string.Format("Could not add Gx/Ix commands to {0}", ConfigFile);
                    return false;
                }
            }
            return true;
        }

        protected override IEnumerable<string> GetArguments()
        {
            List<string> arguments = new()
            {
                string.Format("file={0}", FileSpec),
                string.Format("ncom_dir={0}", Prefix),
                "+proc",
                "-cook",
                Forwards ? "+fwd" : "-fwd",
                Combined ? "+comb" : "-comb",
                Settings.EnableSmoothing ? "+smooth" : "-smooth"
            };
            if (!string.IsNullOrEmpty(ConfigFile))
            {
                arguments.Add(string.Format("cfg={0}", ConfigFile));
            }
            else if (Settings.CfgFileOption == CfgFileOption.Device)
            {
                arguments.Add("+devcfg");
            }

            return arguments;
        }

        /// <summary>
        /// One file per NCOM output of the process type: Simulated gives the forwards file,
        /// Combined the combined file, SimulatednCombined both. With appendChar "" they sit in
        /// the prefix subfolder (folder/run01/fwd.ncom), with "_" beside it (folder/run01_fwd.ncom).
        /// </summary>
        public override IEnumerable<string> GetExpectedOutputFiles(string folder, string extension, string appendChar = "")
        {
            List<string> filenames = new();
            if (Forwards)
            {
                filenames.Add(ComposeFullOutputFilePath(folder, Prefix, appendChar, "fwd" + extension));
            }
            if (Combined)
            {
                filenames.Add(ComposeFullOutputFilePath(folder, Prefix, appendChar, "comb" + extension));
            }
            return filenames;
        }
    }
}
