/*
 * Runs Blended to export the input's configuration: no preprocessing, a fixed argument list that
 * names the input by FileSpec, and one expected output, a .cfg file named after FileSpec.
 */
namespace EvriNix.Blended.NetCore.Processes
{
    public class BlendedConfigExportProcess : AbstractBlendedProcess
    {

        internal BlendedConfigExportProcess(string blendedPath, string inputRDFile) : base(blendedPath, inputRDFile) { }

        public override IEnumerable<string> GetExpectedOutputFiles(string folder, string extension, string appendChar = "")
        {
            // The extension and appendChar are ignored, so CheckOutputFiles looks for e.g.
            // drive1.cfg rather than an .ncom file.
            List<string> filenames = new()
            {
                Path.Combine(folder, string.Format("{0}.cfg", FileSpec)),
            };
            return filenames;
        }

        protected override bool Preprocess(CancellationToken cancelToken)
        {
            return true;
        }

        protected override IEnumerable<string> GetArguments()
        {
            List<string> arguments = new()
            {
                string.Format("file={0}", FileSpec),
                String.Format("cfg_exp={0}", FileSpec),
                "-proc",
                "-cook",
                "-comb"
            };

            return arguments;
        }
    }
}
