/*
 * Holds the parsed layout of a path template: which placeholders it contains, where each one
 * starts in the expanded string and how many characters its value takes. PathFormatDecoder fills
 * Items from a template string and checks each placeholder against the Available catalogue.
 * DecodeFormatted later reads values back out at those positions.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvriNix.BaseStationUtilities.DataModel
{
    public class PathFormatItem
    {
        public string Id { get; }
        public int Position { get; }
        public int Width { get; }

        public PathFormatItem(string _Id, int _Position, int _Width) 
        {
            Id = _Id;
            Position = _Position;
            Width = _Width;
        }
    }

    public class PathFormat
    {
        /// <summary>
        /// Lazily built catalogue of every placeholder id the decoder accepts; Positions here are
        /// -1 and only the id and width are read, by the width lookup in Decode.
        /// </summary>
        private static PathFormat _Available;

        public static PathFormat Available
        {
            get
            {
                // Built on first access without locking, so two threads arriving together may each
                // build their own instance.
                if (_Available == null)
                {
                    _Available = new PathFormat();
                    // Widths match the lengths PathFormatter writes, e.g. yday is left-padded to 3
                    // digits and time24 is hhmm, 4 characters.
                    _Available.Items.Add(new PathFormatItem("name", -1, 4));
                    _Available.Items.Add(new PathFormatItem("NAME", -1, 4));
                    _Available.Items.Add(new PathFormatItem("year", -1, 4));
                    _Available.Items.Add(new PathFormatItem("yday", -1, 3));
                    _Available.Items.Add(new PathFormatItem("shortyear", -1, 2));
                    _Available.Items.Add(new PathFormatItem("a-x", -1, 1));
                    _Available.Items.Add(new PathFormatItem("A-X", -1, 1));
                    _Available.Items.Add(new PathFormatItem("country", -1, 3));
                    _Available.Items.Add(new PathFormatItem("COUNTRY", -1, 3));
                    _Available.Items.Add(new PathFormatItem("time24", -1, 4));
                }
                return _Available;
            }
        }

        public bool Valid { get; }

        public static PathFormat Invalid { get
            {
                // Returns a fresh empty instance with Valid false on every call.
                return new PathFormat(false);
            }
        }

        public IList<PathFormatItem> Items { get; }

        public PathFormat()
        {
            Items = new List<PathFormatItem>();
            Valid = true; 
        }

        private PathFormat(bool valid)
        {
            Items = new List<PathFormatItem>();
            Valid = valid;
        }

        public PathFormat(IEnumerable<PathFormatItem> _Items)
        {
            Items = new List<PathFormatItem>(_Items);
            Valid = true;
        }

        public PathFormat(string format)
        {
            Items = new List<PathFormatItem>();
            // Valid is false for an empty or malformed template, and Items is then empty, because
            // Decode returns early on empty input and clears the list on any other failure.
            Valid = PathFormatDecoder.Decode(format, Items);
        }
    }
}
