/*
 * Class-level attribute holding a settable friendly name; at most one is allowed per class, and
 * subclasses do not inherit it.
 */
using System;

namespace EvriNix.DatabaseFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class SchemaFriendlyNameAttribute  : SchemaAttribute
    {
        public string FriendlyName { get; set; }

        public SchemaFriendlyNameAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }
    }
}
