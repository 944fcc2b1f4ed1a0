using System;

namespace FileJugglerCore.ExceptionReporting
{
    /// <summary>Writes a report of an unexpected exception to the log.</summary>
    public class ExceptionReporter
    {
        /// <param name="exception">The exception to report.</param>
        /// <param name="archive">Offer to archive the configuration with the report (not offered by the engine).</param>
        /// <param name="manual">The user asked for the report (not offered by the engine).</param>
        public void ReportException(Exception exception, bool archive, bool manual)
        {
            Serilog.Log.Logger.Error(exception, "Unexpected error: {error}", exception.Message);
        }
    }
}
