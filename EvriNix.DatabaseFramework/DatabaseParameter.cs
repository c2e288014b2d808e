namespace EvriNix.DatabaseFramework
{
    /// <summary>
    /// A named value bound to an @name marker in an SQL statement.
    /// </summary>
    public class DatabaseParameter
    {
        public string Name { get; }
        public object Value { get; }

        public DatabaseParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
