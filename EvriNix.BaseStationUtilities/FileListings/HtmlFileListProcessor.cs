namespace EvriNix.BaseStationUtilities.FileListings
{
    using EvriNix.BaseStationUtilities.DataModel;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Text stream processor for BKG HTML file list pages
    /// </summary>
    public class HtmlFileListProcessor : BaseStreamFileListProcessor, IFileListingProcessor
    {
        /// <summary>
        /// Rinex Service information
        /// </summary>
        public RinexService Service { get; }

        /// <summary>
        /// Creates a new instance of the reader
        /// </summary>
        /// <param name="filename">The file list HTML file to open and process</param>
        /// <param name="service">The rinex service</param>
        public HtmlFileListProcessor(string filename, RinexService service) : base(filename)
        {
            Service = service;
        }


        public HtmlFileListProcessor(Stream listFileStream, RinexService service) : base(listFileStream)
        {
            Service = service;
        }

        /// <summary>
        /// Builds up to three regexes and collects the first capture group of every match. A link
        /// that matches more than one pattern appears more than once, and sizes are always 0
        /// because an HTML listing has none.
        /// </summary>
        public IEnumerable<FileListingItem> Decode(string rootPath)
        {
            string html = ReadStream();
            IList<FileListingItem> data = new List<FileListingItem>();
            if (!string.IsNullOrEmpty(html))
            {
                List<string> regexs = new List<string>();
                if (!string.IsNullOrEmpty(Service.FilenameTemplateShort))
                {
                    // Template tokens become character classes in the order name, year, shortyear,
                    // yday, hour letter, country, time24. Other template characters, such as '.',
                    // are not escaped and still act as regex syntax.
                    regexs.Add($"<a href=\"({PathFormatter.ReplaceStrings(Service.FilenameTemplateShort.Replace("<type>", "[a-zA-Z]"), "[a-zA-Z0-9]{4}", "[0-9]{4}", "[0-9]{2}", "[0-9]{3}", "[a-zA-Z]", "[a-zA-Z]{3}", "0000")})\">");
                }
                // Some don't put the index step above the day_of_year folders
                // Nevertheless, we need to cater for it in case we have mistakenly
                // pointed a lower level directory
                regexs.Add("<a href=\"(\\w{4}/)\">(\\1)</a>");

                if (!string.IsNullOrEmpty(Service.FilenameTemplateLong))
                {
                    // The long template differs from the short one only in using four digits for
                    // time24.
                    regexs.Add($"<a href=\"({PathFormatter.ReplaceStrings(Service.FilenameTemplateLong.Replace("<type>", "[a-zA-Z]"), "[a-zA-Z0-9]{4}", "[0-9]{4}", "[0-9]{2}", "[0-9]{3}", "[a-zA-Z]", "[a-zA-Z]{3}", "[0-9]{4}")})\">");
                }

                foreach (string regex in regexs)
                {
                    Regex rexp = new Regex(regex);
                    MatchCollection mc = rexp.Matches(html);
                    if (mc.Count > 0)
                    {
                        foreach (Match itemMatch in mc)
                        {
                            if (itemMatch.Groups.Count >= 2)
                            {
                                string match = itemMatch.Groups[1].Value;
                                FileListingItem item = new FileListingItem(MergePaths(rootPath, match), 0);
                                data.Add(item);
                            }
                        }
                    }
                }
            }
            return data;
        }
    }
}
