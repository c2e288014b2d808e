namespace EvriNix.DatabaseFramework
{
  /// <summary>
  /// Contains various data parsing helper functions
  /// </summary>
  public static class DataParsers
  {
    /// <summary>
    /// Quickly parse a generic object into an int, with a default value
    /// <para>
    /// Attempts to parse the result of executing <see cref="object.ToString()"/>, and returns a default value if the result could not be parsed
    /// </para>
    /// </summary>
    /// <param name="value"><see cref="object"/> to be converted to <see cref="int"/></param>
    /// <param name="defaultValue"><see cref="int"/> to return, if the <paramref name="value"/> cannot be converted to an <see cref="int"/></param>
    /// <returns>Result of parsing, or <paramref name="defaultValue"/> if the parsing is unsuccessful</returns>
    public static int ParseInt( object value, int defaultValue )
    {
      // A null value never reaches ToString, so null yields the default rather than throwing.
      if ( value == null ) return defaultValue;
      int iResult;
      // TryParse uses the current culture and rejects fractions or out-of-range text, so "12.5" or
      // "3000000000" give the default.
      return int.TryParse( value.ToString(), out iResult ) ? iResult : defaultValue;
    }

    /// <summary>
    /// Quickly parse a generic object into an int, with a default value
    /// <para>
    /// Attempts to parse the result of executing <see cref="object.ToString()"/>, and returns a default value if the result could not be parsed
    /// </para>
    /// <para>
    /// Same as <see cref="ParseInt(object,int)"/>, but allows the user to check if the parsing worked on an individual basis
    /// </para>
    /// </summary>
    /// <param name="value"><inheritdoc cref="ParseInt(object,int)" path="/param[@name='value']"/></param>
    /// <param name="defaultValue"><inheritdoc cref="ParseInt(object,int)" path="/param[@name='defaultValue']"/></param>
    /// <param name="didParse"><see cref="bool"/> set to true if the value was successfully parsed; otherwise, false</param>
    /// <returns>Result of parsing, or <paramref name="defaultValue"/> if the parsing is unsuccessful</returns>
    public static int ParseInt( object value, int defaultValue, out bool didParse )
    {
      // Null is reported as not parsed, letting callers tell a real default-valued result from a
      // fallback.
      if ( value == null )
      {
        didParse = false;
        return defaultValue;
      }

      int iResult;
      // didParse distinguishes a parsed value equal to defaultValue from a failed parse, e.g. "0"
      // with default 0.
      didParse = int.TryParse( value.ToString(), out iResult );
      return didParse ? iResult : defaultValue;
    }

    /// <summary>
    /// Attempts to parse an <see cref="object"/> value into a nullable <see cref="int"/>
    /// <para>
    /// Attempts to parse the result of executing <see cref="object.ToString()"/>, and returns null if the result could not be parsed
    /// </para>
    /// <para>
    /// Same as <see cref="ParseInt(object,int)"/>, but allows the function to return a null value
    /// </para>
    /// </summary>
    /// <param name="value"><inheritdoc cref="ParseInt(object,int)" path="/param[@name='value']"/></param>
    /// <returns>Result of parsing, or null if the parsing is unsuccessful</returns>
    public static int? ParseNullableInt( object value )
    {
      // Null input and unparsable text both give null, so the two cases cannot be told apart here.
      if ( value == null ) return null;
      int iResult;
      // The cast to int? is needed so both branches of the conditional share a nullable type.
      return int.TryParse( value.ToString(), out iResult ) ? (int?)iResult : null;
    }

    /// <summary>
    /// Attempts to parse an <see cref="object"/> value into a <see cref="decimal"/>
    /// <para>
    /// Attempts to parse the result of executing <see cref="object.ToString()"/>, and returns a default value if the result could not be parsed
    /// </para>
    /// <para>
    /// Same as <see cref="ParseInt(object,int,out bool)"/>, but for <see cref="decimal"/> values
    /// </para>
    /// </summary>
    /// <param name="value"><inheritdoc cref="ParseInt(object,int)" path="/param[@name='value']"/></param>
    /// <param name="defaultValue">Value to return if the object cannot be parsed into a <see cref="decimal"/></param>
    /// <param name="didParse"><inheritdoc cref="ParseInt(object,int,out bool)" path="/param[@name='didParse']"/></param>
    /// <returns>Result of parsing, or <paramref name="defaultValue"/> if the result is unsuccessful</returns>
    public static decimal ParseDecimal( object value, decimal defaultValue, out bool didParse )
    {
      if ( value == null )
      {
        didParse = false;
        return defaultValue;
      }

      decimal iResult = default;
      // Parsing follows the current culture, so "1,5" and "1.5" may give different results on
      // different machines.
      didParse = decimal.TryParse( value.ToString(), out iResult );
      return didParse ? iResult : defaultValue;
    }
  }
}
