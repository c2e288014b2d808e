/*
 * Signature for handlers of log events that carry LogEventArgs.
 */
namespace EvriNix.BaseStationUtilities.NetCore
{
    public delegate void LogEventHandler(object sender, LogEventArgs e);
}
