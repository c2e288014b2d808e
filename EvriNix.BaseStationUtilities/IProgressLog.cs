/*
 * Progress message sink that takes a line with arguments and can be cleared.
 */
namespace EvriNix.BaseStationUtilities
{
    public interface IProgressLog
    {
        void LogLine(string line, params object[] args);
        void Clear();
    }
}
