using System;

namespace EvriNix.Graphs
{
    /// <summary>
    /// Simple exception to throw when trying to add elements to a unique sequence when the element added already exists.
    /// </summary>
    public class SequenceElementNotUniqueException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SequenceElementNotUniqueException() : base("Sequence element is not unique!")
        {
        }
    }
}
