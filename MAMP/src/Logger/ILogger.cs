/*
 * Contract for adding one entry, tagged with a type, to a log.
 */
namespace Logger
{
    public interface ILogger
    {
        void AddToLog(string Type, string Entry);

    }
}
