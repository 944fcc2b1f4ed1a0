/*
 * Forwards the engine's logging calls to a Serilog logger unchanged and carries an
 * ExceptionReporter along. ForContext wraps the enriched Serilog logger in a new instance, so the
 * original logger does not gain the property.
 */
using System;
using FileJugglerCore.ExceptionReporting;
using Serilog;

namespace FileJugglerCore.Log
{
    public class FileJugglerLogger : IFileJugglerLogger
    {
        private readonly ILogger logger;
        private readonly ExceptionReporter exceptionReporter;

        public FileJugglerLogger(ILogger logger, ExceptionReporter exceptionReporter)
        {
            this.logger = logger;
            this.exceptionReporter = exceptionReporter;
        }

        /// <summary>
        /// The values fill the template's placeholders in order.
        /// </summary>
        public void Debug(string messageTemplate, params object[] values) => logger.Debug(messageTemplate, values);
        public void Information(string messageTemplate, params object[] values) => logger.Information(messageTemplate, values);
        public void Warning(string messageTemplate, params object[] values) => logger.Warning(messageTemplate, values);
        public void Error(string messageTemplate, params object[] values) => logger.Error(messageTemplate, values);
        public void Error(Exception exception, string messageTemplate, params object[] values) => logger.Error(exception, messageTemplate, values);

        public IFileJugglerLogger ForContext(string propertyName, object value)
        {
            // Each call returns a new wrapper. Chaining ForContext("rule", …) and then
            // ForContext("file", …) gives a logger that carries both properties.
            return new FileJugglerLogger(logger.ForContext(propertyName, value), exceptionReporter);
        }
    }
}
