using System.IO;
using LiteDB;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace FileJugglerCore.Log
{
    /// <summary>
    /// Writes each log event as a document of the "log" collection: _t time (BSON DateTime), _mt the
    /// message template, _m the rendered message, _l the level name, _x the exception, and the event's
    /// properties (such as rule and file) as top-level text keys.
    /// </summary>
    public class LiteDbSink : ILogEventSink
    {
        public const string CollectionName = "log";
        private static readonly MessageTemplateTextFormatter MessageFormatter = new MessageTemplateTextFormatter("{Message:l}");
        private readonly ILiteCollection<BsonDocument> collection;

        public LiteDbSink(LiteDatabase database)
        {
            collection = database.GetCollection(CollectionName);
            collection.EnsureIndex("_t");
        }

        public void Emit(LogEvent logEvent)
        {
            var message = new StringWriter();
            MessageFormatter.Format(logEvent, message);
            var document = new BsonDocument
            {
                ["_t"] = logEvent.Timestamp.LocalDateTime,
                ["_mt"] = logEvent.MessageTemplate.Text,
                ["_m"] = message.ToString(),
                ["_l"] = logEvent.Level.ToString(),
            };
            if (logEvent.Exception != null) document["_x"] = logEvent.Exception.ToString();
            foreach (var property in logEvent.Properties)
            {
                document[property.Key] = property.Value is ScalarValue scalar ? scalar.Value?.ToString() ?? "" : property.Value.ToString();
            }
            collection.Insert(document);
        }
    }
}
