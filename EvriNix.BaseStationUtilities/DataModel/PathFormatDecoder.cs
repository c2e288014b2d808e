/*
 * Parses a path template such as <year>/<yday> into positioned placeholder items, and reads values
 * back out of a concrete path using those items. Decode walks the template one character at a time
 * with a two-state machine. For each closed placeholder it measures the offset in the string as it
 * will look once earlier placeholders are expanded to their fixed widths. DecodeFormatted then
 * cuts each value from a formatted path at that offset and width.
 */
namespace EvriNix.BaseStationUtilities.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class PathFormatDecoder
    {
        private enum DecoderState
        {
            Initializing = 0,
            Identifier = 1
        }

        public static bool Decode(string format, IList<PathFormatItem> decodedItems)
        {
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }
            bool valid = true;

            DecoderState state = DecoderState.Initializing;
            int current = 0;
            int last = format.Length - 1;
            string currentToken = string.Empty;

            // Stops at the first error; every error path clears decodedItems first, so a failed
            // decode leaves the list empty.
            while (valid && current <= last)
            {
                string currentChar = format.Substring(current, 1);
                if (currentChar == "<")
                {
                    if (state == DecoderState.Identifier)
                    {
                        // nested '<'
                        decodedItems.Clear();
                        valid = false;
                    }
                    else
                    {
                        // Text outside angle brackets also builds up in currentToken but is
                        // dropped here, so literal characters only matter through the positions
                        // they occupy.
                        currentToken = string.Empty;
                        state = DecoderState.Identifier;
                    }
                }
                else if (currentChar == ">")
                {
                    if (state == DecoderState.Identifier)
                    {
                        // Only ids listed in PathFormat.Available are accepted, and the item's
                        // width is taken from that entry.
                        PathFormatItem item = PathFormat.Available.Items.FirstOrDefault(pfi => pfi.Id == currentToken);
                        if (item == null)
                        {
                            decodedItems.Clear();
                            valid = false;
                        }
                        else
                        {
                            // Check that the string is otherwise formatted correctly. Only the
                            // tokens before this one's '<' are replaced, so a repeated token is
                            // found at its own place.
                            int start = current - currentToken.Length - 1;
                            // Earlier placeholders become runs of '0' of their width, so position
                            // counts expanded characters. For "<year><yday>" at yday's '>' current
                            // is 11, start is 11-4-1=6, "<year>" becomes "0000", the string reads
                            // "0000<yday>" and yday lands at position 4 with width 3.
                            string stripped = PathFormatter.ReplaceStrings(format.Substring(0, start), decodedItems) + format.Substring(start);
                            string test = $"<{currentToken}>";
                            int position = stripped.IndexOf(test);
                            if (position >= 0)
                            {
                                decodedItems.Add(new PathFormatItem(currentToken, position, item.Width));
                            }
                            else
                            {
                                decodedItems.Clear();
                                valid = false;
                            }
                        }
                        currentToken = string.Empty;
                        state = DecoderState.Initializing;
                    }
                    else
                    {
                        // A '>' with no open '<' makes the whole template invalid.
                        decodedItems.Clear();
                        valid = false;
                    }
                }
                else
                {
                    currentToken += currentChar;
                }
                current++;
            }
            return valid;
        }

        /// <summary>
        /// Returns an empty dictionary when the string is empty or the format is null, invalid or
        /// has no items. With the format "&lt;year&gt;&lt;yday&gt;" and the string "2015123", year
        /// is "2015" and yday is "123". A value running past the end is cut short, one starting
        /// past the end is empty, and only the first item with a given id is kept.
        /// </summary>
        public static Dictionary<string, string> DecodeFormatted(string formattedString, PathFormat format)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(formattedString) && format != null && format.Valid && format.Items != null && format.Items.Count() > 0)
            {
                foreach (var item in format.Items)
                {
                    if (item.Position < formattedString.Length)
                    {
                        string itemString = formattedString.Substring(item.Position, Math.Min(formattedString.Length - item.Position, item.Width));
                        if (!values.ContainsKey(item.Id))
                        {
                            values.Add(item.Id, itemString);
                        }
                    }
                    else
                    {
                        if (!values.ContainsKey(item.Id))
                        {
                            values.Add(item.Id, string.Empty);
                        }
                    }
                }
            }
            return values;
        }
    }
}
