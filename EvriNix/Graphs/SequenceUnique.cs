using System.Collections.Generic;
using System.Linq;

namespace EvriNix.Graphs
{
    /// <summary>
    /// Implementation of a sequence which makes sure every element added / inserted is unique. If this policy is violated an exception is thrown.
    /// </summary>
    /// <typeparam name="T">The type of the sequence.</typeparam>
    public class SequenceUnique<T> : Sequence<T>
    {
        #region Constructors

        public SequenceUnique() { }

        /// <summary>
        /// Positions are counted from 1 to match Sequence. Start and End are taken from the first
        /// and last items, as Append would set them.
        /// </summary>
        public SequenceUnique(IEnumerable<T> items) : this()
        {
            // Build dictionary
            int position = 1;
            foreach (T item in items)
            {
                if (_Dictionary.ContainsKey(item))
                {
                    // Any duplicate aborts construction, so a SequenceUnique never holds an
                    // element twice.
                    throw new SequenceElementNotUniqueException();
                }
                else
                {
                    _Dictionary.Add(item, new List<int>() { position });
                }

                position++;
            }

            Start = Length > 0 ? ElementAt(1) : default;
            End = Length > 0 ? ElementAt(Length) : default;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Position of a specific item in the sequence.
        /// </summary>
        /// <param name="item">Item to find.</param>
        /// <returns>Position of an item. Returns 0 if not found.</returns>
        public int PositionOf(T item)
        {
            List<int> positions = PositionsOf(item);

            if (positions != null && positions.Count() > 0)
            {
                // Uniqueness guarantees at most one position, so the first entry is the only one.
                return positions[0]; // Will only ever be 1 for unique sequence
            }
            else
            {
                // 0 can never be a real position because positions start at 1.
                return 0;
            }
        }

        /// <summary>
        /// Relative position of an item.
        /// </summary>
        /// <param name="item1">Item to search for.</param>
        /// <param name="item2">Item to compare to.</param>
        /// <returns>0 or greater if item is after item to compare to. Less than zero if item is before item to compare to.</returns>
        public int RelativePosition(T item1, T item2)
        {
            if (!_Dictionary.ContainsKey(item1))
            {
                // Both items must exist; otherwise PositionOf would return 0 and give a misleading
                // difference.
                throw new System.ArgumentException("Item 1 does not exist in the sequence");
            }
            if (!_Dictionary.ContainsKey(item2))
            {
                throw new System.ArgumentException("Item 2 does not exist in the sequence");
            }

            // Example: item1 at position 2 and item2 at position 5 give -3, so item1 comes first.
            return PositionOf(item1) - PositionOf(item2);
        }

        /// <summary>
        /// Determines if an item exists BEFORE another item in the global sequence order.
        /// </summary>
        /// <param name="item1">Item to check if is before the other.</param>
        /// <param name="item2">Item to compare to.</param>
        /// <returns>A boolean indicating if the first item is before the second one in the sequence.</returns>
        public bool IsBefore(T item1, T item2)
        {
            return RelativePosition(item1, item2) < 0;
        }

        /// <summary>
        /// Determines if an item exists AFTER another item in the global sequence order.
        /// </summary>
        /// <param name="item1">Item to check if is after the other.</param>
        /// <param name="item2">Item to compare to.</param>
        /// <returns>A boolean indicating if the first item is after the second one in the sequence.</returns>
        public bool IsAfter(T item1, T item2)
        {
            return RelativePosition(item1, item2) > 0;
        }

        #endregion


        #region Overridden Methods

        public override int Append(T item)
        {
            // Checked before the base call so a rejected item leaves the sequence unchanged.
            if (_Dictionary.ContainsKey(item))
            {
                throw new SequenceElementNotUniqueException();
            }
            else
            {
                return base.Append(item);
            }
        }

        public override void Insert(T item, int position)
        {
            if (_Dictionary.ContainsKey(item))
            {
                throw new SequenceElementNotUniqueException();
            }
            else
            {
                base.Insert(item, position);
            }
        }

        #endregion
    }
}
