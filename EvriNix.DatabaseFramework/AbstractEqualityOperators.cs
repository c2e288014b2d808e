namespace EvriNix.DatabaseFramework
{
    /// <summary>
    ///     Enables simple comparison between 2 objects values
    /// </summary>
    public static class AbstractEqualityOperators
    {
        /// <summary>
        /// Null-safe identity check: two objects count as equal when both are null or their Id
        /// values are equal, whatever their other fields hold.
        /// </summary>
        public static bool AreEqual<T>(T obj1, T obj2) where T : IDatabaseObject
        {
            // Case 1 - two objects are both null  
            if (obj1 == null && obj2 == null)
                return true;

            // Case 2 - one of the objects is null (but not both)
            if (obj1 == null && obj2 != null || obj1 != null && obj2 == null)
                return false;

            // Case 3 - Both objects are real, so we compare IDs
            return obj1.Id.Equals(obj2.Id);
            
        }


        /// <summary>
        /// Same null handling as AreEqual, but compares the underlying raw values with Equals
        /// instead of Ids.
        /// </summary>
        public static bool AreRawValuesEqual<T>(T obj1, T obj2) where T : IInterpretedDataValue
        {
            // Case 1 - two objects are both null  
            if (obj1 == null && obj2 == null)
                return true;

            // Case 2 - one of the objects is null (but not both)
            if (obj1 == null && obj2 != null || obj1 != null && obj2 == null)
                return false;

            // Case 3 - Both objects are real, so we compare the raw values
            return obj1.GetRawValue().Equals(obj2.GetRawValue());
        }
    }
}
