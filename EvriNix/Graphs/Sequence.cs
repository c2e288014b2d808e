using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EvriNix.Graphs
{
    /// <summary>
    /// An ordered sequence of items of type V.  This class is "thread safe" to read from on multiple threads so long as you are NOT appending or inserting elements at the same time.
    /// </summary>
    public partial class Sequence<V> : ISequence<V>, IEnumerable<V>
    {
        #region Fields

        /// <summary>
        /// Internally, we use a dictionary to store the position of every element and allow fast lookup when needed
        /// </summary>
        protected Dictionary<V, List<int>> _Dictionary; // Map of values inside of the sequence to their position(s)

        #endregion

        #region Properties

        /// <summary>
        /// Counts occurrences, not distinct items: A,B,A has length 3 across two keys. Each call is
        /// a full scan.
        /// </summary>
        public int Length
        {
            get
            {
                int count = 0;
                foreach (var key in _Dictionary.Keys)
                {
                    count += _Dictionary[key].Count;
                }

                return count;
            }
        }

        /// <summary>
        /// This is the "head node".  Where this sequence starts.
        /// </summary>
        public V Start { get; protected set; }

        /// <summary>
        /// This is the "tail node".  Where the sequence ends.
        /// </summary>
        public V End { get; protected set; }

        /// <summary>
        /// Positions start at 1. On an empty sequence ElementAt(1) throws, so Begin does too.
        /// </summary>
        public V Begin
        {
            get { return ElementAt(1); }
        }

        #endregion

        #region Constructor

        public Sequence()
        {
            _Dictionary = new Dictionary<V, List<int>>();
        }

        /// <summary>
        /// Creates a sequence holding a single item.
        /// </summary>
        public Sequence(V item) : this()
        {
            // Going through Append sets Start and End.
            Append(item);
        }

        /// <summary>
        /// Start and End are taken from the first and last items, as Append would set them.
        /// </summary>
        public Sequence(IEnumerable<V> items) : this()
        {
            // Build dictionary
            int position = 1;
            foreach (V item in items)
            {
                if (_Dictionary.ContainsKey(item))
                {
                    _Dictionary[item].Add(position);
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

        /// <summary>
        /// Copy constructor
        /// </summary>
        public Sequence(Sequence<V> sequence)
        {
            if (sequence != null)
            {
                // Position lists are copied so appending to the copy does not change the
                // original's positions.
                _Dictionary = sequence._Dictionary.ToDictionary(pair => pair.Key, pair => new List<int>(pair.Value));

                Start = sequence.Start;
                End = sequence.End;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the positions of an item in the sequence.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>A copy of a list of integers the item resides at. Null or empty list if item is not found in collection.</returns>
        public List<int> PositionsOf(V item)
        {
            if (_Dictionary.ContainsKey(item))
            {
                // A copy is returned so callers cannot corrupt the stored positions.
                return new List<int>(_Dictionary[item]);
            }

            return null; // Not found!
        }

        /// <summary>
        /// Appends an item to the very end of the sequence.
        /// </summary>
        public virtual int Append(V item)
        {
            // Nothing sits past Length, so this never moves an existing item.
            IncrementPositionsGreaterThan(Length);

            // Length has not changed yet, so the new item gets position Length+1.
            AddItemToDictionary(item, Length + 1);

            // Only the first append sets Start.
            if (Length == 1)
            {
                Start = item;
            }

            End = item;

            return Length;
        }

        /// <summary>
        /// Inserts an item into the sequence at a given point.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="position">The position to add it at.</param>
        public virtual void Insert(V item, int position)
        {
            if (position > Length)
            {
                throw new IndexOutOfRangeException();
            }

            if (position <= 0)
            {
                throw new IndexOutOfRangeException();
            }

            // Shifts items at or after position up by one to open the slot. Example: inserting
            // at 2 into A,B,C moves B to 3 and C to 4.
            IncrementPositionsGreaterThan(position - 1); // All items that come after need to be incremented
            AddItemToDictionary(item, position);

            // End is never updated here because the last item is moved up and stays last.
            if (position == 1)
            {
                Start = item;
            }
        }

        /// <summary>
        /// Removes every occurrence of item, and throws if it has none.
        /// </summary>
        public void Remove(V item)
        {
            if (!this._Dictionary.ContainsKey(item))
            {
                throw new ArgumentException("Item does not exist in sequence");
            }

            List<int> deletedIndexes = this._Dictionary[item];

            // Each other position drops by the number of removed positions below it: with a b a c,
            // removing a moves b 2→1 and c 4→2.
            for (int i = 0; i < this._Dictionary.Keys.Count(); i++)
            {
                V otherItem = this._Dictionary.Keys.ElementAt(i);
                if (!otherItem.Equals(item))
                {
                    List<int> newPositions = new List<int>();

                    int positionIndex = 0;
                    while (positionIndex < this._Dictionary[otherItem].Count())
                    {
                        int originalPos = _Dictionary[otherItem][positionIndex];
                        int newPos = originalPos - deletedIndexes.Count(oldPos => _Dictionary[otherItem][positionIndex] > oldPos);

                        newPositions.Add(newPos);

                        positionIndex++;
                    }

                    _Dictionary[otherItem] = newPositions;
                }
            }

            this._Dictionary.Remove(item);

            // Start and End are stored, so they are taken again from what remains.
            Start = Length > 0 ? ElementAt(1) : default;
            End = Length > 0 ? ElementAt(Length) : default;
        }

        public IEnumerable<V> Backwards
        {
            get
            {
                for (int i = Length; i > 0; i--)
                {
                    yield return ElementAt(i);
                }
            }
        }

        /// <summary>
        /// Gets an element at a specific position in the sequence.
        /// </summary>
        /// <param name="position">The position in the sequence (1 indexed) of the element to get.</param>
        /// <returns></returns>
        public V ElementAt(int position)
        {
            if (position <= 0 || position > Length)
            {
                throw new IndexOutOfRangeException();
            }

            // Linear search over all positions makes each lookup O(n), so full enumeration is
            // O(n²).
            foreach (V item in _Dictionary.Keys)
            {
                foreach (int itemPosition in _Dictionary[item])
                {
                    if (itemPosition == position)
                    {
                        return item;
                    }
                }
            }

            // Reached only if the positions have gaps.
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Counts the number of times an element appears in the sequence.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int CountOf(V item)
        {
            if (_Dictionary.ContainsKey(item))
            {
                return _Dictionary[item].Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Determines if sequence contains an item.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns>A boolean indicating if the item is in the sequence.</returns>
        public bool Contains(V item)
        {
            return _Dictionary.ContainsKey(item);
        }

        /// <summary>
        /// Determines if the given item contains any duplicate entries ANYWHERE in the sequence.
        /// </summary>
        /// <returns>A boolean indicating if the item has a duplicate entry.</returns>
        public bool HasRepeat()
        {
            if (_Dictionary != null && _Dictionary.Count > 0)
            {
                IEnumerable<V> items = _Dictionary.Keys;
                foreach (var item in items)
                {
                    // One list longer than 1 means some value appears twice anywhere in the
                    // sequence.
                    if (_Dictionary[item].Count > 1)
                    {
                        return true; // Found a duplicate
                    }
                }
            }

            return false; // No duplicates found
        }

        #endregion

        #region Private Methods

        private void AddItemToDictionary(V item, int position)
        {
            if (_Dictionary.ContainsKey(item))
            {
                _Dictionary[item].Add(position);
            }
            else
            {
                _Dictionary.Add(item, new List<int>() { position });
            }
        }

        private void IncrementPositionsGreaterThan(int position)
        {
            // Each position list is changed by index while a snapshot is read, so the lists never
            // change length during the loop.
            var keys = _Dictionary.Keys.ToList(); // Need to make a copy because modifying collection we are iterating through
            foreach (var item in keys)
            {
                var positions = _Dictionary[item].ToList();
                for (int i = 0; i < positions.Count(); i++)
                {
                    if (positions[i] > position)
                    {
                        _Dictionary[item][i]++;
                    }
                }
            }
        }

        #endregion

        #region Operators

        public static Sequence<V> operator +(Sequence<V> seq1, Sequence<V> seq2)
        {
            // Assumes seq2 is not empty; seq2.ElementAt(1) throws otherwise.
            Debug.Assert((seq1.End == null && seq1.Length == 0) || !seq1.End.Equals(seq2.Start), "Seq1 and Seq2's start value need to be different");

            // seq1 is copied so neither operand is changed.
            Sequence<V> newSeq = new Sequence<V>(seq1);

            int _seq1Length = seq1.Length;
            int _seq2Length = seq2.Length;

            // add first item in seq2 to seq1 (to join the two sequences)
            newSeq.Append(seq2.ElementAt(1));

            for (int i = 2; i <= _seq2Length; i++)
            {
                V item = seq2.ElementAt(i);
                newSeq.Append(item);
            }

            // Example: lengths 2 and 3 must give 5, because every item of seq2 is appended.
            Debug.Assert(newSeq.Length == _seq1Length + _seq2Length, $"Sequenece add operator should keep same length of both sequences added, 1 is {_seq1Length} items long, and two is {_seq2Length} but the output is {newSeq.Length} that means the operator DOES NOT work.");

            return newSeq;
        }

        public static Sequence<V> operator ++(Sequence<V> seq)
        {
            // Changes seq in place and closes the loop by repeating the head: A,B becomes A,B,A.
            seq.Append(seq.Start);
            return seq;
        }

        public static bool operator ==(Sequence<V> seq1, Sequence<V> seq2)
        {
            bool isNull1 = (object)seq1 == null;
            bool isNull2 = (object)seq2 == null;
            if (isNull1 && isNull2)
            {
                return true;
            }
            else if (isNull1 != isNull2)
            {
                return false;
            }
            else
            {
                // The same key count plus a full intersection means both hold the same set of keys.
                if (seq1.Length == seq2.Length &&
                    seq1._Dictionary.Keys.Count() == seq2._Dictionary.Keys.Count() &&
                    seq1._Dictionary.Keys.Intersect(seq2._Dictionary.Keys).Count() == seq1._Dictionary.Keys.Count())
                {
                    foreach (V key in seq1._Dictionary.Keys)
                    {
                        List<int> pos1 = seq1._Dictionary[key];
                        List<int> pos2 = seq2._Dictionary[key];
                        if (pos1.Count() == pos2.Count())
                        {
                            //will also accept them being arranged in a different order but still having only matching posisitions
                            if (pos1.Intersect(pos2).Count() == pos1.Count())
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static bool operator !=(Sequence<V> seq1, Sequence<V> seq2)
        {
            return !(seq1 == seq2);
        }

        /// <summary>
        /// Defers to ==, so sequences with the same positions per item are equal whatever order the
        /// dictionary holds them in.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Sequence<V> && obj as Sequence<V> == this);
        }

        /// <summary>
        /// XOR doesn't depend on the order keys and positions are visited in, which matches ==. The
        /// hash changes whenever the sequence is edited.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 149201928;

            foreach (V key in _Dictionary.Keys)
            {
                hash = hash ^ key.GetHashCode();
                foreach (int pos in _Dictionary[key])
                {
                    //a bit of defence against bad performance on sequences with many repeats
                    hash = hash ^ (pos.GetHashCode() >> pos);
                }
            }

            return hash;
        }

        public override string ToString()
        {
            int length = Length;
            string str = "";
            for (int i = 1; i <= length; i++)
            {
                // Example: A,B,A prints as "A,B,A".
                str += ElementAt(i).ToString();

                if (i < length)
                {
                    str += ",";
                }
            }

            return str;
        }

        #endregion

        #region IEnumerable<V> Implementation

        public virtual IEnumerator<V> GetEnumerator()
        {
            return new SequenceEnumerator<V>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // SequenceEnumerator implements IEnumerator, so the generic enumerator serves here too.
            return GetEnumerator();
        }

        #endregion
    }
}
