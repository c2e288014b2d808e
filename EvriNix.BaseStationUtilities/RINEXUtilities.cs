using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace EvriNix.BaseStationUtilities
{
    /// <summary>
    /// Conversions of downloaded RINEX files.
    /// </summary>
    public static class RINEXUtilities
    {
        /// <summary>
        /// The state of one differenced value of compact RINEX: the value and its differences up to
        /// the order given at its initialisation ("n&amp;value").
        /// </summary>
        private class Difference
        {
            public long[] Values;
            public int Order;
        }

        /// <summary>
        /// The state of one satellite: its observation values and its LLI/SSI flags.
        /// </summary>
        private class Satellite
        {
            public Difference[] Values;
            public string Flags = string.Empty;
        }

        /// <summary>
        /// Decompresses a Hatanaka compressed (compact RINEX 1.0 or 3.0) observation file into a plain
        /// RINEX file beside it, named with ".rnx" for ".crx" or "o" for the "d" of ".YYd".
        /// </summary>
        /// <param name="compressed">The compact RINEX file, which is kept.</param>
        /// <param name="rinex">The plain RINEX file written.</param>
        /// <param name="error">The error message if the file could not be decompressed.</param>
        /// <returns>Whether the file was decompressed.</returns>
        public static bool ConvertHatanakaCompressedRINEX(FileInfo compressed, out FileInfo rinex, out string error)
        {
            rinex = null;
            error = string.Empty;

            string extension = compressed.Extension;
            if (extension.ToLower() == ".crx") extension = extension.Substring(0, 1) + (extension[1] == 'C' ? "RNX" : "rnx");
            else if (extension.EndsWith("d")) extension = extension.Substring(0, extension.Length - 1) + "o";
            else if (extension.EndsWith("D")) extension = extension.Substring(0, extension.Length - 1) + "O";
            else extension += ".rnx";
            FileInfo output = new FileInfo(Path.Combine(compressed.DirectoryName, Path.GetFileNameWithoutExtension(compressed.Name) + extension));

            try
            {
                using (StreamReader reader = new StreamReader(compressed.FullName))
                using (StreamWriter writer = new StreamWriter(output.FullName, false, new UTF8Encoding(false)))
                {
                    Decompress(reader, writer);
                }
            }
            catch (Exception ex)
            {
                if (output.Exists) output.Delete();
                error = ex.Message;
                return false;
            }

            rinex = output;
            return true;
        }

        /// <summary>
        /// Writes the plain RINEX of a compact RINEX file.
        /// </summary>
        private static void Decompress(StreamReader reader, StreamWriter writer)
        {
            string line = reader.ReadLine();
            if (line == null || !Label(line).StartsWith("CRINEX VERS") || Label(reader.ReadLine() ?? string.Empty) != "CRINEX PROG / DATE")
            {
                throw new InvalidDataException("Not a compact RINEX file.");
            }

            // CRINEX 1.0 holds RINEX 2 and CRINEX 3.0 RINEX 3: the epoch flag, the satellite count,
            // the satellite list (all on the one line) and the clock offset sit at other columns.
            bool version3 = line.TrimStart().StartsWith("3");
            int flag_column = version3 ? 31 : 28;
            int list_column = version3 ? 41 : 32;
            string clock_format = version3 ? "0.000000000000" : "0.000000000";
            decimal clock_unit = version3 ? 1000000000000m : 1000000000m;

            // The number of observation types, by satellite system for RINEX 3 (' ' for RINEX 2).
            Dictionary<char, int> types = new Dictionary<char, int>();
            while ((line = reader.ReadLine()) != null)
            {
                writer.WriteLine(line);
                string label = Label(line);
                if (label == "END OF HEADER") break;
                if (label == "# / TYPES OF OBSERV" && line.Substring(0, 6).Trim() != string.Empty) types[' '] = int.Parse(line.Substring(0, 6));
                if (label == "SYS / # / OBS TYPES" && line[0] != ' ') types[line[0]] = int.Parse(line.Substring(3, 3));
            }

            string epoch = string.Empty;
            Difference clock = null;
            Dictionary<string, Satellite> satellites = new Dictionary<string, Satellite>();

            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0) continue;

                // An epoch line is given whole when it starts with '&' (CRINEX 1) or '>' (CRINEX 3),
                // otherwise as its text difference from the epoch line before.
                if (line[0] == '&') epoch = " " + line.Substring(1);
                else if (line[0] == '>') epoch = line;
                else epoch = Repair(epoch, line);

                epoch = epoch.PadRight(list_column);
                int flag = epoch[flag_column] - '0';
                int count = int.Parse(epoch.Substring(flag_column + 1, 3));
                string head = epoch.Substring(0, flag_column + 4).TrimEnd();

                // Event records (flags 2 to 5) are followed by their lines as they are.
                if (flag >= 2 && flag <= 5)
                {
                    writer.WriteLine(head);
                    for (int i = 0; i < count; i++) writer.WriteLine(reader.ReadLine());
                    continue;
                }

                // The clock offset line is empty when the epoch has no clock offset.
                string clock_line = reader.ReadLine();
                string clock_text = string.Empty;
                if (clock_line == null || clock_line.Length == 0) clock = null;
                else clock_text = (Next(ref clock, clock_line) / clock_unit).ToString(clock_format, CultureInfo.InvariantCulture);

                string[] list = Enumerable.Range(0, count).Select(i => epoch.PadRight(list_column + 3 * count).Substring(list_column + 3 * i, 3)).ToArray();

                if (version3)
                {
                    writer.WriteLine(clock_text.Length == 0 ? head : head.PadRight(41) + clock_text.PadLeft(15));
                }
                else
                {
                    // RINEX 2 gives 12 satellites a line, the clock offset after the first line's.
                    for (int i = 0; i < count || i == 0; i += 12)
                    {
                        string sats = (i == 0 ? head : new string(' ', 32)) + string.Concat(list.Skip(i).Take(12));
                        writer.WriteLine(i == 0 && clock_text.Length > 0 ? sats.PadRight(68) + clock_text.PadLeft(12) : sats);
                    }
                }

                // Satellites missing from this epoch lose their state.
                Dictionary<string, Satellite> current = new Dictionary<string, Satellite>();
                foreach (string sat in list)
                {
                    int n = types[version3 ? sat[0] : ' '];
                    if (!satellites.TryGetValue(sat, out Satellite state)) state = new Satellite { Values = new Difference[n] };
                    current[sat] = state;

                    // Values are separated by one space, an empty one is missing, and missing ones at
                    // the end may be left out; the rest of the line is the difference of the flags.
                    string data = reader.ReadLine() ?? string.Empty;
                    string[] observations = new string[n];
                    int position = 0;
                    for (int j = 0; j < n; j++)
                    {
                        string text = string.Empty;
                        if (position < data.Length)
                        {
                            int end = data.IndexOf(' ', position);
                            if (end < 0) end = data.Length;
                            text = data.Substring(position, end - position);
                            position = end + 1;
                        }

                        if (text.Length == 0) state.Values[j] = null;
                        else observations[j] = (Next(ref state.Values[j], text) / 1000m).ToString("0.000", CultureInfo.InvariantCulture).PadLeft(14);
                    }
                    state.Flags = Repair(state.Flags, position < data.Length ? data.Substring(position) : string.Empty).PadRight(2 * n);

                    // A missing value is written blank with its flags; RINEX 2 has 5 values a line.
                    string[] fields = observations.Select((o, j) => o == null ? new string(' ', 16) : o + state.Flags.Substring(2 * j, 2)).ToArray();
                    if (version3)
                    {
                        writer.WriteLine((sat + string.Concat(fields)).TrimEnd());
                    }
                    else
                    {
                        for (int j = 0; j < n; j += 5) writer.WriteLine(string.Concat(fields.Skip(j).Take(5)).TrimEnd());
                    }
                }
                satellites = current;
            }
        }

        /// <summary>
        /// Gets the next value of a differenced field from its text: "n&amp;value" starts it again
        /// with differences up to order n; otherwise the text is the next difference, whose order
        /// rises by one each epoch until it reaches n.
        /// </summary>
        private static long Next(ref Difference difference, string text)
        {
            int initialise = text.IndexOf('&');
            if (initialise > 0)
            {
                difference = new Difference { Values = new long[int.Parse(text.Substring(0, initialise)) + 1] };
                difference.Values[0] = long.Parse(text.Substring(initialise + 1));
            }
            else
            {
                if (difference == null) throw new InvalidDataException("Difference without initialisation: " + text);
                if (difference.Order < difference.Values.Length - 1) difference.Order++;
                difference.Values[difference.Order] = long.Parse(text);
                for (int k = difference.Order - 1; k >= 0; k--) difference.Values[k] += difference.Values[k + 1];
            }

            return difference.Values[0];
        }

        /// <summary>
        /// Applies a text difference: a space keeps the old character, '&amp;' makes a space and any
        /// other character replaces the old one; the text may run on past the old one.
        /// </summary>
        private static string Repair(string old, string difference)
        {
            char[] text = old.PadRight(difference.Length).ToCharArray();
            for (int i = 0; i < difference.Length; i++)
            {
                if (difference[i] == '&') text[i] = ' ';
                else if (difference[i] != ' ') text[i] = difference[i];
            }

            return new string(text);
        }

        /// <summary>
        /// Gets the label of a RINEX header line (from column 61).
        /// </summary>
        private static string Label(string line)
        {
            return line.Length > 60 ? line.Substring(60).TrimEnd() : string.Empty;
        }

        /// <summary>
        /// GLONASS navigation records are timed in UTC; turning them into GPS time needs the GPS-UTC
        /// leap seconds, which only the optional LEAP SECONDS header line gives, and receivers often
        /// leave it out or write 0. For a GLONASS navigation file (RINEX 2 type G, or RINEX 3 type N
        /// of system R) without a positive LEAP SECONDS, the leap seconds at the date of its first
        /// record are written there. Any other file is left as it is.
        /// </summary>
        /// <param name="file">The RINEX file.</param>
        public static void FixLeapSecondsIfGlonass(FileInfo file)
        {
            string type = File.ReadLines(file.FullName).FirstOrDefault() ?? string.Empty;
            if (Label(type) != "RINEX VERSION / TYPE") return;
            type = type.PadRight(41);
            if (type[20] != 'G' && (type[20] != 'N' || type[40] != 'R')) return;

            List<string> lines = File.ReadAllLines(file.FullName).ToList();
            int end = lines.FindIndex(l => Label(l) == "END OF HEADER");
            if (end < 0 || end + 1 >= lines.Count) return;
            int leap_line = lines.FindIndex(0, end, l => Label(l) == "LEAP SECONDS");
            if (leap_line >= 0 && int.TryParse(lines[leap_line].Substring(0, 6), out int leap_seconds) && leap_seconds > 0) return;

            // The record starts with the satellite, then the year (two digits in RINEX 2), month and day.
            string[] record = lines[end + 1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int year = int.Parse(record[1]);
            if (year < 100) year += year < 80 ? 2000 : 1900;
            UtcNano day = new UtcNano(year, int.Parse(record[2]), int.Parse(record[3]), 0, 0, 0, 0, 0, 0);
            string leap = ((day.ToGPSNanoseconds(true) - day.ToGPSNanoseconds(false)) / 1000000000L).ToString().PadLeft(6);

            if (leap_line >= 0) lines[leap_line] = leap + lines[leap_line].Substring(6);
            else lines.Insert(end, leap.PadRight(60) + "LEAP SECONDS");
            File.WriteAllLines(file.FullName, lines);
        }
    }
}
