/*
 * Adds or removes one item on a collection passed in as IEnumerable, choosing the call from the
 * name of the runtime type: List`1, IList`1 or ObservableCollection`1. Any other runtime type
 * raises ArgumentException. When the collection's generic argument is T itself, the typed Add or
 * Remove is called; otherwise the method is found and invoked through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNix.DatabaseFramework
{
    public class BaseDatabaseListFactory
    {
        public void AddToList<T>(IEnumerable<T> list, T item)
        {
            string typeName = list.GetType().Name;
            // Only the runtime class name is compared, so a subclass of List<T> with its own name
            // is rejected.
            if ((typeName == "List`1") || typeName == "IList`1")
            {
                if (list.GetType().GetGenericArguments().Contains(typeof(T)))
                {
                    (list as IList<T>).Add(item);
                }
                else
                {
                    // Reached when the element type differs from T, for example a List of a
                    // concrete class passed in, through IEnumerable covariance, as an IEnumerable
                    // of an interface it implements.
                    list.GetType().GetMethod("Add").Invoke(list, new object[] { item });
                }
            }
            else if (typeName == "ObservableCollection`1")
            {
                if (list.GetType().GetGenericArguments().Contains(typeof(T)))
                {
                    (list as System.Collections.ObjectModel.ObservableCollection<T>).Add(item);
                }
                else
                {
                    list.GetType().GetMethod("Add").Invoke(list, new object[] { item });
                }
            }
            else
            {
                // The message carries the runtime type name, for example HashSet`1.
                throw new ArgumentException(string.Format("List type \"{0}\" is not supported", typeName));
            }
        }
        
        public void RemoveFromList<T>(IEnumerable<T> list, T item)
        {
            // Works the same way as AddToList; an item that is not in the list is left to the
            // collection's own Remove.
            string typeName = list.GetType().Name;
            if ((typeName == "List`1") || typeName == "IList`1")
            {
                if (list.GetType().GetGenericArguments().Contains(typeof(T)))
                {
                    (list as IList<T>).Remove(item);
                }
                else
                {
                    list.GetType().GetMethod("Remove").Invoke(list, new object[] { item });
                }
            }
            else if (typeName == "ObservableCollection`1")
            {
                if (list.GetType().GetGenericArguments().Contains(typeof(T)))
                {
                    (list as System.Collections.ObjectModel.ObservableCollection<T>).Remove(item);
                }
                else
                {
                    list.GetType().GetMethod("Remove").Invoke(list, new object[] { item });
                }
            }
            else
            {
                throw new ArgumentException(string.Format("List type \"{0}\" is not supported", typeName));
            }
        }

    }
}
