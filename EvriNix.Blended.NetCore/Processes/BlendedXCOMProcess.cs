/*
 * Runs Blended to produce .cd and .xcom files for the input, with no preprocessing and arguments
 * that name the input and both outputs by FileSpec.
 */
namespace EvriNix.Blended.NetCore.Processes
{
    internal class BlendedXCOMProcess : AbstractBlendedProcess
    {
        internal BlendedXCOMProcess(string blendedPath, string inputRDFile) : base(blendedPath, inputRDFile) { }

        protected override bool Preprocess(CancellationToken cancelToken)
        {
            return true;
        }

        protected override IEnumerable<string> GetArguments()
        {
            List<string> arguments = new()
            {
                string.Format("file={0}", FileSpec),
                String.Format("cook_cd={0}", FileSpec),
                String.Format("cook_xcom={0}", FileSpec),
                "+cook",
                "-comb",
                "-proc"
            };

            return arguments;
        }

        public override IEnumerable<string> GetExpectedOutputFiles(string folder, string extension, string appendChar = "")
        {
            // The extension and appendChar are ignored; CheckOutputFiles checks both paths, e.g.
            // drive1.cd and drive1.xcom, and reports each one that is missing or empty.
            List<string> filenames = new()
            {
                Path.Combine(folder, string.Format("{0}.cd", this.FileSpec)),
                Path.Combine(folder, string.Format("{0}.xcom", this.FileSpec)),
            };
            return filenames;
        }
    }
}
