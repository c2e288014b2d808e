#pragma warning disable 1591

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marker attribute declared in this assembly for the compiler's use.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        { }
    }
}
