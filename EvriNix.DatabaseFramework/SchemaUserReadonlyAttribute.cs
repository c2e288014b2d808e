/*
 * Marker attribute with no data, placed on properties and inherited by subclasses.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SchemaUserReadonlyAttribute : SchemaAttribute
    { }
}
