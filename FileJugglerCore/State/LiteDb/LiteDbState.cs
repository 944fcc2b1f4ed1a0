using LiteDB;

namespace FileJugglerCore.State.LiteDb
{
    /// <summary>
    /// Base of the persisted state objects: each is one document of the "state" collection, and each
    /// property setter writes its value at once, since no caller saves state explicitly.
    /// </summary>
    public abstract class LiteDbState
    {
        private readonly ILiteCollection<BsonDocument> collection;
        private readonly string name;

        protected LiteDbState(LiteDatabase database, string name)
        {
            Database = database;
            collection = database.GetCollection("state");
            this.name = name;
        }

        protected LiteDatabase Database { get; }

        protected T Get<T>(string key, T defaultValue)
        {
            var document = collection.FindById(name);
            if (document == null || !document.ContainsKey(key)) return defaultValue;
            return (T)Database.Mapper.Deserialize(typeof(T), document[key]);
        }

        protected void Set<T>(string key, T value)
        {
            lock (collection)
            {
                var document = collection.FindById(name) ?? new BsonDocument { ["_id"] = name };
                document[key] = Database.Mapper.Serialize(typeof(T), value);
                collection.Upsert(document);
            }
        }
    }
}
