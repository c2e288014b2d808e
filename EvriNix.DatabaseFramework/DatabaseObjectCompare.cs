/*
 * Equality helpers for database objects, their values and lists of them. ObjectsEqual is the hub:
 * it picks a rule by runtime type and hands lists to the ListsEqual overloads. Those overloads
 * call back into ObjectsEqual, or into each item's MemberwiseEquals. Database objects match by Id
 * alone in ObjectsEqual but member by member in the typed ListsEqual, and times are compared only
 * to the whole second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public static class DatabaseObjectCompare
    {
        /// <summary>
        /// With deepCheck the work goes to obj1's MemberwiseEquals, which receives deepCheck too.
        /// Without it, only the two Index values are compared with ==. In both modes two nulls are
        /// equal and a single null is not.
        /// </summary>
        public static bool DbObjectsEqual(IDatabaseObject obj1, IDatabaseObject obj2, bool deepCheck = true)
        {
            if (deepCheck)
            {
                // if both are null return true else if both not null call their ObjectsEqual function
                return (obj1 == null && obj2 == null) || (obj1 != null && obj2 != null && obj1.MemberwiseEquals(obj2, deepCheck));
            }
            else
            {
                //single level deep check
                if (obj1 == null && obj2 == null)
                {
                    return true;
                }
                else
                {
                    if (obj1 != null && obj2 != null)
                    {
                        if (obj1.Index == obj2.Index)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;

                }
            }
        }

        /// <summary>
        /// Strings are enumerable but are reported as not being lists. Any other object whose type
        /// exposes IEnumerable counts, and null gives false.
        /// </summary>
        public static bool IsList(object obj)
        {
            bool retVal = false;
            if (obj == null)
                retVal = false;
            else
            {
                Type objType = obj.GetType();
                if (objType == typeof(string))
                    retVal = false;
                else
                    retVal = objType.GetInterface(typeof(IEnumerable<IDatabaseObject>).ToString()) != null || objType.GetInterface(typeof(IEnumerable).ToString()) != null;
            }
            return retVal;
        }

        public static bool ObjectsEqual(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }
            else if (obj1 != null && obj2 != null)
            {
                Type type1 = obj1.GetType();
                Type type2 = obj2.GetType();
                // The types must match exactly, or one must be declared nested inside the other.
                // An int 5 and a long 5 therefore compare unequal.
                if (type1 == type2 || type1.GetNestedTypes().Contains(type2) || type2.GetNestedTypes().Contains(type1))
                {
                    // Database objects are equal here when their Id values match, whatever their
                    // other members hold.
                    if (type1.GetInterface(typeof(IDatabaseObject).ToString()) != null)
                    {
                        return (obj1 as IDatabaseObject).Id == (obj2 as IDatabaseObject).Id;
                    }
                    else if (type1.GetInterface(typeof(IInterpretedDataValue).ToString()) != null)
                    {
                        // Interpreted values are unwrapped, and their raw values are compared
                        // through this same method.
                        return ObjectsEqual((obj1 as IInterpretedDataValue).GetRawValue(), (obj2 as IInterpretedDataValue).GetRawValue());
                    }
                    else if (type1.GetInterface(typeof(IEnumerable<IDatabaseObject>).ToString()) != null)
                    {
                            // Lists of database objects are paired by Id rather than by position,
                            // and each pair is compared member by member.
                            return ListsEqual(obj1 as IEnumerable<IDatabaseObject>, obj2 as IEnumerable<IDatabaseObject>, false);
                    }
                    else if (type1 == typeof(string))
                    {
                        // String is tested before the general IEnumerable branch below, because a
                        // string is also enumerable and would otherwise be compared character by
                        // character.
                        return (obj1 as string).Equals(obj2 as string);
                    }
                    else if (type1.GetInterface(typeof(IEnumerable).ToString()) != null)
                    {
                        return ListsEqual(obj1 as IEnumerable, obj2 as IEnumerable);
                    }
                    else if (type1 == typeof(DateTime) || type1 == typeof(DateTime?))
                    {
                        // Only year through second are compared, so 10:15:30.200 and 10:15:30.900
                        // count as equal.
                        return DateTimeEqual(obj1 as DateTime?, obj2 as DateTime?);
                    }
                    else if (type1.IsValueType)
                    {
                        // Other value types use their own Equals. A reference type that matches
                        // none of the branches above makes the method throw. That exception
                        // reaches callers such as ListsEqual and DatabaseObjectIndex.Equals, which
                        // do not catch it.
                        return obj1.Equals(obj2);
                    }
                    else
                        throw new Exception("Cannot compare values!");
                }
                else 
                    return false;

            }
            else 
                return false;
        }

        /// <summary>
        /// Walks both sequences in step. An exhausted side is read as null, so a longer list
        /// compares its extra item against null and fails.
        /// </summary>
        public static bool ListsEqual(IEnumerable list1, IEnumerable list2)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }
            else if (list1 != null && list2 != null)
            {
                IEnumerator enumerator1 = list1.GetEnumerator();
                IEnumerator enumerator2 = list2.GetEnumerator();
                bool movenext1 = enumerator1.MoveNext();
                bool movenext2 = enumerator2.MoveNext();
                int count = 0;
                bool firstNotEqual = false;
                while (movenext1 || movenext2)
                {
                    object obj1 = null;
                    object obj2 = null;
                    // If reading Current throws InvalidOperationException, the exception is
                    // swallowed. Whatever was read so far, with null for the failing side, is
                    // still compared in the finally block.
                    try
                    {
                        obj1 = movenext1 ? enumerator1.Current : null;
                        obj2 = movenext2 ? enumerator2.Current : null;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    finally
                    {
                        // Each round compares the pair and advances both enumerators, and the loop
                        // returns false at the first unequal pair. For [1,2] and [1,3], round two
                        // compares 2 with 3 and the method returns false.
                        if (!ObjectsEqual(obj1, obj2))
                            firstNotEqual = true;
                        count++;
                        movenext1 = enumerator1.MoveNext();
                        movenext2 = enumerator2.MoveNext();
                    }
                    if (firstNotEqual)
                        return false;
                }
                // Two empty sequences make no rounds and count as equal.
                if (count > 0)
                {
                    if (movenext1 != movenext2)
                        return false;
                    else
                        return true;
                }
                else
                    return true;
            }
            // One null list and one non-null list are unequal.
            return false;
        }

        /// <summary>
        /// The lists must have the same Count, and two nulls are equal. With useListIndex, items
        /// are paired by position. Otherwise each list1 item is paired with the first list2 item
        /// that has the same Id, so duplicate Ids in list2 always resolve to the earliest one. Each
        /// pair must pass a deep MemberwiseEquals. Example: [A(Id 1), B(Id 2)] against [B, A] fails
        /// by position but passes by Id when members match.
        /// </summary>
        public static bool ListsEqual<T>(IEnumerable<T> list1, IEnumerable<T> list2, bool useListIndex = true) where T : IDatabaseObject
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }
            else if (list1 != null && list2 != null && list1.Count() == list2.Count())
            {
                bool retVal = true;
                // Items are fetched with ElementAt, so a sequence may be walked again on every
                // pass.
                for (int i = 0; i < list1.Count(); i++)
                {
                    T item1 = list1.ElementAt(i);
                    T item2 = default(T);
                    
                    if (useListIndex)
                        item2 = list2.ElementAt(i);
                    else
                    {
                        //lookup item2 by item1 ID value
                        foreach (T objInLst2 in list2)
                        {
                            if (objInLst2.Id == item1.Id)
                            {
                                item2 = objInLst2;
                                break;
                            }
                        }
                    }
                    
                    // When list2 has no item with a matching Id, the lists are unequal.
                    if (item2 != null)
                    {
                        if (!item1.MemberwiseEquals(item2, true))
                        {
                            retVal = false;
                            break;
                        }
                    }
                    else
                    {
                        retVal = false;
                        break;
                    }
                }
                return retVal;
            }
            return false;
        }

        /// <summary>
        /// This overload always pairs items by position.
        /// </summary>
        public static bool ListsEqual<T>(List<T> list1, List<T> list2) where T : IDatabaseObject
        {
            return ListsEqual<T>(list1, list2, true);
        }

        /// <summary>
        /// The lists must be the same length and equal element by element, in order, using each
        /// element's Equals.
        /// </summary>
        public static bool ValueListsEqual<T>(List<T> list1, List<T> list2) 
        {
            if (list1 == null && list2 == null)
            {
                return false;
            }
            else if (list1 != null && list2 != null && list1.Count == list2.Count)
            {
                bool retVal = true;
                for (int i = 0; i < list1.Count; i++)
                {
                    if (!list1[i].Equals(list2[i]))
                    {
                        retVal = false;
                        break;
                    }
                }
                return retVal;
            }
            return false;
        }

        /// <summary>
        /// Both null is equal and exactly one null is unequal. Otherwise item1's Equals decides, so
        /// the result follows that type's own rules.
        /// </summary>
        public static bool NullableEqual<T>(T item1, T item2)
        {
            if (item1 == null && item2 == null)
                return true;
            else if ((item1 == null) != (item2 == null))
                return false;
            else
                return item1.Equals(item2);
        }

        /// <summary>
        /// Fractions of a second and DateTimeKind are ignored, so a UTC and a local time with the
        /// same components are equal.
        /// </summary>
        public static bool DateTimeEqual(DateTime? time1, DateTime? time2)
        {
            if (time1 == null && time2 == null)
                return true;
            else if ((time1 == null) != (time2 == null))
                return false;
            else if (time1.Value.Year != time2.Value.Year)
                return false;
            else if (time1.Value.Month != time2.Value.Month)
                return false;
            else if (time1.Value.Day != time2.Value.Day)
                return false;
            else if (time1.Value.Hour != time2.Value.Hour)
                return false;
            else if (time1.Value.Minute != time2.Value.Minute)
                return false;
            else if (time1.Value.Second != time2.Value.Second)
                return false;
            return true;
        }
    }
}
