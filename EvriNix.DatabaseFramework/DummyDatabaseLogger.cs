/*
 * Supplies an IDatabaseLogger whose methods all discard their input, so code that needs a logger
 * can run with no log output.
 */
using System;

namespace EvriNix.DatabaseFramework
{
  public class DummyDatabaseLogger : IDatabaseLogger
  {
    public void Debug( string logLine, params object[] parameters )
    {
    }

    /// <summary>
    /// Both Error overloads also ignore the exception passed in.
    /// </summary>
    public void Error( Exception ex, string logLine, params object[] parameters )
    {
    }

    public void Error( string logLine, params object[] parameters )
    {
    }

    public void Fatal( string logLine, params object[] parameters )
    {
    }

    public void Info( string logLine, params object[] parameters )
    {
    }

    public void Warn( string logLine, params object[] parameters )
    {
    }
  }
}
