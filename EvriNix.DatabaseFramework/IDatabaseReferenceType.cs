/*
 * An object type that lists its permitted values through GetAvailableValues and converts itself to
 * a target type under a given culture.
 */
using System.Collections.Generic;
using System.Globalization;

namespace EvriNix.DatabaseFramework {
    public interface IDatabaseReferenceType : IDatabaseObject {
        IEnumerable<IDatabaseObject> GetAvailableValues();
        object Convert(System.Type targetType, object parameter, CultureInfo culture);
    } // IDatabaseReferenceType
} // namespace EvriNix.DatabaseFramework
