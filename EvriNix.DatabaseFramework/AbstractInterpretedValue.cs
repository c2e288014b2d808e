/*
 * Wraps one string so that derived types behave as value objects: text, equality and hashing all
 * come from that string. The values a concrete subclass allows are found by reading the static
 * properties that reflection returns for it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvriNix.DatabaseFramework
{
    public abstract class AbstractInterpretedValue : IInterpretedDataValue
    {
        protected string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Compares only the strings and ignores the concrete type, so two different subclasses
        /// holding the same string are Equals but not ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AbstractInterpretedValue))
            {
                return false;
            }
            return Value == (obj as AbstractInterpretedValue).Value;
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }

        public object GetRawValue()
        {
            return Value;
        }

        public void SetInterpretedValue(object value)
        {
            // Any non-string argument, such as a boxed number, is rejected rather than converted.
            if (value is string)
            {
                Value = value.ToString();
            }
            else
            {
                throw new InvalidInterpretedValueTypeException(value.GetType());
            }
        }

        public virtual IEnumerable<IInterpretedDataValue> GetAvailableInterpretedValues()
        {
            IList<IInterpretedDataValue> values = new List<IInterpretedDataValue>();
            Type type = GetType();
            foreach (PropertyInfo item in ReflectionHelper.GetStaticProperties(type, type))
            {
                // Static properties are read with a null target, and the as cast adds null for any
                // value that is not an IInterpretedDataValue.
                values.Add(item.GetValue(null) as IInterpretedDataValue);
            }

            return values;
        }

        public static bool operator ==(AbstractInterpretedValue exp1, AbstractInterpretedValue exp2)
        {
            // Two null operands return true here, before the null check below.
            if (ReferenceEquals(exp1, exp2))
            {
                return true;
            }
            if (exp1 is null || exp2 is null)
            {
                return false;
            }
            return exp1.GetType() == exp2.GetType() && exp1.Value == exp2.Value;
        }

        public static bool operator !=(AbstractInterpretedValue exp1, AbstractInterpretedValue exp2)
        {
            return !(exp1 == exp2);
        }
    }
}
