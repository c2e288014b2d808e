/*
 * A value with a raw form and a settable interpreted form, plus the list of interpreted values it
 * can take.
 */
using System.Collections.Generic;

namespace EvriNix.DatabaseFramework {
    public interface IInterpretedDataValue {
        object GetRawValue();

        void SetInterpretedValue(object value);
        IEnumerable<IInterpretedDataValue> GetAvailableInterpretedValues();
    } // IInterpretedDataValue
} // namespace EvriNix.DatabaseFramework
