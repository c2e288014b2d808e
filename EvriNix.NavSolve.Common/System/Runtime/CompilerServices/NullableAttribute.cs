#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    using global::System;
    using global::System.ComponentModel;

    // Embed this attribute in all projects so that the compiler can produce nullable reference warnings.
    // https://github.com/dotnet/roslyn/issues/41513

    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Event |
                    AttributeTargets.Parameter |
                    AttributeTargets.ReturnValue |
                    AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Public readonly field, so readers get the flags without a property call.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag is wrapped in a one-element array, so readers always see the same array
        /// shape.
        /// </summary>
        public NullableAttribute(byte c)
        {
            NullableFlags = new byte[] {c};
        }

        /// <summary>
        /// Keeps the caller's array reference as is, with no copy and no null check.
        /// </summary>
        public NullableAttribute(byte[] c)
        {
            NullableFlags = c;
        }
    }

    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Struct |
                    AttributeTargets.Delegate |
                    AttributeTargets.Method |
                    AttributeTargets.Interface,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// One byte applied as the default for every member inside the annotated scope.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte c)
        {
            Flag = c;
        }
    }
}
