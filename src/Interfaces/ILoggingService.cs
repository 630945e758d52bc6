/*
 * Declares writing a message to a log file chosen by action name.
 */
namespace DorlaNia.Payment.Api.Services.Interfaces
{
    public interface ILoggingService
    {
        void WriteLogToFile(string actionName, string message);
    }
}
