/*
 * Internal copies of the attributes the C# compiler looks up by full name to record nullable
 * reference annotations, so that code in this assembly can use them.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Method |
        AttributeTargets.Struct |
        AttributeTargets.Delegate | 
        AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte p)
        {
            Flag = p;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Property |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte p)
        {
            // A single byte is wrapped into a one-element array, so readers always see an array.
            NullableFlags = new byte[] { p };
        }

        public NullableAttribute(byte[] p)
        {
            // The array is stored as given, not copied.
            NullableFlags = p;
        }
    }
}
