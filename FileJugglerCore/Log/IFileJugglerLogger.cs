using System;

namespace FileJugglerCore.Log
{
    /// <summary>
    /// Logging API of the engine, Serilog-style message templates. Properties added with ForContext
    /// (such as "rule" and "file") are kept as top-level keys of the log document.
    /// </summary>
    public interface IFileJugglerLogger
    {
        void Debug(string messageTemplate, params object[] values);
        void Information(string messageTemplate, params object[] values);
        void Warning(string messageTemplate, params object[] values);
        void Error(string messageTemplate, params object[] values);
        void Error(Exception exception, string messageTemplate, params object[] values);
        IFileJugglerLogger ForContext(string propertyName, object value);
    }
}
