namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// For some reason the netcore class libary (I'm guessing for compatibility reasons) doesnt have the
    /// embedded attribute defined.  We just define it again here and its taked care of.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Marks these locally defined attribute types as embedded in this assembly.
        /// </summary>
        public EmbeddedAttribute()
        {

        }
    }
}
