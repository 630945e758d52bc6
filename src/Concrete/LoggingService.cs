/*
 * Appends a message and a dashed separator line to a text file named from the action name and the
 * current local date, creating the log directory when it is missing. Nothing is written when
 * LoggingPath is empty.
 */
using Nexus.Models.Settings;
using System.Text;

namespace DorlaNia.Payment.Api.Services.Concrete
{
    public class LoggingService(AppSettings appSettings) : Interfaces.ILoggingService
    {
        private readonly AppSettings _appSettings = appSettings;

        public void WriteLogToFile(string actionName, string message)
        {

            var logPath = _appSettings.LoggingPath;
            if (!string.IsNullOrEmpty(logPath))
            {
                // Directory creation sits outside the try, so its failures reach the caller, while
                // errors during the append are swallowed.
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(message);
                    str.AppendLine("---------------------------------------------------------------------------------------");
                    // The action name is lower-cased and the date is written as ddMMyyyy, so every
                    // call with the same action on the same day appends to one file.
                    File.AppendAllText(Path.Combine(logPath, $"lorratro_{actionName.ToLower()}_{DateTime.Now.ToString("ddMMyyyy")}.txt"), str.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
