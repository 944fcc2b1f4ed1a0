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
        private readonly BsonMapper mapper;
        private readonly string name;

        protected LiteDbState(LiteDatabase database, string name)
        {
            mapper = database.Mapper;
            collection = database.GetCollection("state");
            this.name = name;
        }

        protected T Get<T>(string key, T defaultValue)
        {
            var document = collection.FindById(name);
            if (document == null || !document.ContainsKey(key)) return defaultValue;
            return (T)mapper.Deserialize(typeof(T), document[key]);
        }

        protected void Set<T>(string key, T value)
        {
            lock (collection)
            {
                var document = collection.FindById(name) ?? new BsonDocument { ["_id"] = name };
                document[key] = mapper.Serialize(typeof(T), value);
                collection.Upsert(document);
            }
        }
    }
}
