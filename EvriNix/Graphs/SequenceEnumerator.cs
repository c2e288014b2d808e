using System.Collections;
using System.Collections.Generic;

namespace EvriNix.Graphs
{
    /// <summary>
    /// Implementation of sequence enumerator. This class should in _theory_ be able to enumerate over any sequence.
    /// </summary>
    /// <typeparam name="T">The type of the sequence.</typeparam>
    public class SequenceEnumerator<T> : IEnumerator<T>
    {
        #region Fields

        private ISequence<T> _sequence;

        #endregion

        #region Constructor

        public SequenceEnumerator(ISequence<T> seq)
        {
            _sequence = seq;
        }

        #endregion

        #region Methods

        public bool MoveNext()
        {
            // Positions are 1-based to match ISequence.ElementAt, and position 0 is before the
            // first element.
            position++;
            // Length is recomputed on every step, so changing the sequence during enumeration
            // changes where it ends.
            return (position <= _sequence.Length);
        }

        public void Reset() { position = 0; }

        T IEnumerator<T>.Current
        {
            get { return Current; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public T Current
        {
            get
            {
                try
                {
                    // Reading Current before MoveNext or after the end asks for position 0 or
                    // Length+1, which ElementAt rejects.
                    return _sequence.ElementAt(position);
                }
                catch (System.IndexOutOfRangeException)
                {
                    // Turned into InvalidOperationException, the exception IEnumerator expects for
                    // an invalid Current.
                    throw new System.InvalidOperationException();
                }
            }
        }

        #endregion

        #region IDisposable Support

        private int position;

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // There is nothing to release; the flag only records that Dispose ran.
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
