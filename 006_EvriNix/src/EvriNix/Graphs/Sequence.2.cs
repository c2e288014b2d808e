using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.Graphs
{
  /// <summary>
  /// Each item maps to the list of 1-based positions it holds, so a repeated item has several
  /// positions.
  /// </summary>
  public class Sequence<T> : IEnumerable<T>, IEnumerable, ISequence<T>
  {

    protected Dictionary<T, List<int>> _Dictionary { get; }

    /// <summary>
    /// Recomputed on every read by summing the position lists, so its cost grows with the number of
    /// distinct items.
    /// </summary>
    public int Length
    {
      get
      {
        int length = 0;
        foreach (T s in _Dictionary.Keys)
        {
          if (_Dictionary[s] != null)
          {
            length += _Dictionary[s].Count();
          }
        }
        return length;
      }
    }

    /// <summary>
    /// Positions start at 1. On an empty sequence both Begin and End return default(T).
    /// </summary>
    public T Begin
    {
      get { return ElementAt(1); }
    }

    public T End
    {
      get { return ElementAt(Length); }
    }

    public Sequence()
    {
      _Dictionary = new Dictionary<T, List<int>>();
    }

    public Sequence(T item)
      : this()
    {
      this._Dictionary.Add(item, new List<int>() { 1 });
    }

    /// <summary>
    /// Positions follow enumeration order from 1, and a repeat adds to its item's list: [a, b, a]
    /// gives a→{1,3}, b→{2}.
    /// </summary>
    public Sequence(IEnumerable<T> items)
      : this()
    {
      int pos = 1;

      foreach (T item in items)
      {
        if (!_Dictionary.ContainsKey(item))
        {
          this._Dictionary.Add(item, new List<int>());
        }
        this._Dictionary[item].Add(pos);
        pos = pos + 1;
      }
    }

    /// <summary>
    /// Each position list is copied, so an Append on either sequence doesn't change the other's
    /// lists.
    /// </summary>
    public Sequence(Sequence<T> other)
      : this()
    {

      foreach (T key in other._Dictionary.Keys)
      {
        List<int> newPositions = new List<int>(other._Dictionary[key]);

        this._Dictionary.Add(key, newPositions);
      }

    }

    /// <summary>
    /// For a present item this returns the stored list, so changing it changes this sequence. An
    /// absent item gets a new empty list.
    /// </summary>
    public List<int> PositionsOf(T item)
    {
      if (_Dictionary.ContainsKey(item))
      {
        return _Dictionary[item];
      }
      return new List<int>();
    }

    public int CountOf(T item)
    {
      return PositionsOf(item).Count();
    }

    public bool HasRepeat()
    {
      foreach (T key in _Dictionary.Keys)
      {
        if (_Dictionary[key].Count() > 1)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Length + 1 is read before the item's list grows, so the item lands one past the old end, and
    /// the returned Length is that position. A null item throws from Dictionary.
    /// </summary>
    public virtual int Append(T item)
    {
      if (!_Dictionary.ContainsKey(item))
      {
        _Dictionary.Add(item, new List<int>());
      }
      _Dictionary[item].Add(Length + 1);
      return Length;
    }

    /// <summary>
    /// Removes every occurrence of item, and throws if it has none.
    /// </summary>
    public void Remove(T item)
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
        T otherItem = this._Dictionary.Keys.ElementAt(i);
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
    }

    /// <summary>
    /// Position is 1-based, and Length + 1 appends.
    /// </summary>
    public virtual void Insert(T item, int position)
    {
      if (position > Length + 1)
      {
        throw new ArgumentException(String.Format("Position {0} is out of bounds (max value = {1})", position, Length + 1));
      }

      List<int> insertedIndexes = null;
      if (!_Dictionary.ContainsKey(item))
      {
        insertedIndexes = new List<int>() { position };
        _Dictionary.Add(item, insertedIndexes);
      }
      else
      {
        insertedIndexes = new List<int>();

        for (int i = 0; i < this._Dictionary[item].Count(); i++)
        {
          int newPos = this._Dictionary[item][i];
          // Copies already at or after position move up one, so the new copy can take position
          // itself.
          if (newPos >= position) { newPos++; }
          insertedIndexes.Add(newPos);
        }
        insertedIndexes.Add(position);
        _Dictionary[item] = insertedIndexes;
      }

      // For a new item, insertedIndexes is just {position}, so inserting x at 2 into a b c moves b
      // 2→3 and c 3→4.
      for (int i = 0; i < this._Dictionary.Keys.Count(); i++)
      {
        T otherItem = this._Dictionary.Keys.ElementAt(i);
        if (!otherItem.Equals(item))
        {
          List<int> newPositions = new List<int>();

          int positionIndex = 0;
          while (positionIndex < this._Dictionary[otherItem].Count())
          {
            int originalPos = _Dictionary[otherItem][positionIndex];
            int newPos = originalPos + insertedIndexes.Count(oldPos => this._Dictionary[otherItem][positionIndex] >= oldPos);

            newPositions.Add(newPos);

            positionIndex++;
          }

          _Dictionary[otherItem] = newPositions;
        }
      }

    }

    /// <summary>
    /// Returns default(T) for a position outside 1..Length. Every key's positions are scanned on
    /// each call.
    /// </summary>
    public T ElementAt(int position)
    {
      T item = default(T);
      if (position >= 1 && position <= Length)
      {
        foreach (T key in _Dictionary.Keys)
        {
          foreach (int pos in _Dictionary[key])
          {
            if (pos == position)
            {
              item = key;
              break;
            }
          }
        }
      }

      return item;
    }

    public IEnumerator<T> GetEnumerator()
    {
      return new SequenceEnumerator<T>(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }


    public static bool operator ==(Sequence<T> seq1, Sequence<T> seq2)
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
          foreach (T key in seq1._Dictionary.Keys)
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

    public static bool operator !=(Sequence<T> seq1, Sequence<T> seq2)
    {
      return !(seq1 == seq2);
    }

    /// <summary>
    /// Defers to ==, so sequences with the same positions per item are equal whatever order the
    /// dictionary holds them in.
    /// </summary>
    public override bool Equals(object obj)
    {
      return (obj is Sequence<T> && obj as Sequence<T> == this);
    }

    /// <summary>
    /// XOR doesn't depend on the order keys and positions are visited in, which matches ==. The
    /// hash changes whenever the sequence is edited.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = 149201928;

      foreach (T key in _Dictionary.Keys)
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

  }

}
