/*
 * Parses a text list whose first line names its columns and whose other lines each describe one
 * remote file. It locates the directory_path and size_bytes columns from the heading and reads
 * those values from every later line. It keeps only paths that match the service's short or long
 * filename template and returns them joined onto the root path.
 */
namespace EvriNix.BaseStationUtilities.FileListings
{
    using EvriNix.BaseStationUtilities.DataModel;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;

    public class ListFileProcessor : BaseStreamFileListProcessor, IFileListingProcessor
    {
        public RinexService Service { get; }

        public ListFileProcessor(Stream listFileStream, RinexService service)
            : base(listFileStream)
        {
            Service = service;
        }

        public ListFileProcessor(string fullFilename, RinexService service)
            : base(fullFilename)
        {
            Service = service;
        }

        public IEnumerable<FileListingItem> Decode(string rootPath)
        {
            string html = ReadStream();
            IList<FileListingItem> data = new List<FileListingItem>();
            if (!string.IsNullOrEmpty(html))
            {
                // Splitting on '\n' keeps any '\r' at a line end, which the Trim on the merged
                // path removes.
                string[] lines = html.Split('\n');

                if (lines.Length > 0)
                {
                    // First we need to decode the list file headings
                    int pathColumn = -1;
                    int sizeColumn = -1;

                    // A heading such as "INFO: directory_path  size_bytes" becomes
                    // ["directory_path", "size_bytes"], so pathColumn is 0 and sizeColumn is 1.
                    string headingLine = SquashSpaces(lines[0].Replace("INFO:", string.Empty)).Trim();
                    string[] headingItems = headingLine.Split(' ');
                    for (int loop = 0; loop < headingItems.Length; loop++)
                    {
                        if (headingItems[loop].Equals("directory_path", StringComparison.InvariantCultureIgnoreCase))
                        {
                            pathColumn = loop;
                        }
                        else if (headingItems[loop].Equals("size_bytes", StringComparison.InvariantCultureIgnoreCase))
                        {
                            sizeColumn = loop;
                        }
                    }

                    int lineCount = lines.Length;

                    // Without a directory_path heading nothing is returned.
                    if (pathColumn >= 0)
                    {
                        // Read the body of the file next
                        for (int loop = 1; loop < lineCount; loop++)
                        {
                            // Body lines are not trimmed, so a leading space adds an empty first
                            // value and shifts every column by one.
                            string[] values = SquashSpaces(lines[loop]).Split(' ');
                            string path = pathColumn < values.Length ? values[pathColumn] : string.Empty;
                            int length = 0;

                            // A missing or non-numeric size leaves length at 0.
                            if (sizeColumn >= 0 && sizeColumn < values.Length && !int.TryParse(values[sizeColumn], out length))
                            {
                                length = 0;
                            }

                            if (!string.IsNullOrEmpty(path))
                            {
                                bool valid = true;
                                // With no service every path is kept; with one, a path is kept
                                // only if one of its templates matches, so a service with no
                                // templates keeps nothing.
                                if (Service != null)
                                {
                                    valid = false;
                                    if (!string.IsNullOrEmpty(Service.FilenameTemplateShort))
                                    {
                                        // Placeholders become regex classes:
                                        // "<name><yday>0.<shortyear>o" turns into
                                        // "[A-Za-z0-9]{4}[0-9]{3}0.[0-9]{2}o", which matches
                                        // "abcd1230.15o". The match is unanchored, so it may occur
                                        // anywhere in the path, and '.' matches any character.
                                        Regex rexp = new Regex(PathFormatter.ReplaceStrings(Service.FilenameTemplateShort.Replace("<type>", "[a-zA-Z]"), "[A-Za-z0-9]{4}", "[0-9]{4}", "[0-9]{2}", "[0-9]{3}", "[a-zA-Z]", "[a-z]{3}", "[0-9]{4}"));
                                        valid = rexp.Matches(path).Count > 0;
                                    }
                                    if (!valid && !string.IsNullOrEmpty(Service.FilenameTemplateLong))
                                    {
                                        Regex rexp = new Regex(PathFormatter.ReplaceStrings(Service.FilenameTemplateLong.Replace("<type>", "[a-zA-Z]"), "[A-Za-z0-9]{4}", "[0-9]{4}", "[0-9]{2}", "[0-9]{3}", "[a-zA-Z]", "[a-z]{3}", "[0-9]{4}"));
                                        valid = rexp.Matches(path).Count > 0;
                                    }
                                }
                                if (valid)
                                {
                                    data.Add(new FileListingItem(MergePaths(rootPath, path).Trim(), length));
                                }
                            }
                        }
                    }
                }
            }
            return data;
        }
    }
}
