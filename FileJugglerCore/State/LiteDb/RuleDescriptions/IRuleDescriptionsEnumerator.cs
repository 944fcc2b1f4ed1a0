/*
 * Keeps a LiteDB collection of rule id and description records so that the log can name rules
 * after they are deleted. Update upserts one record per rule, keyed by its RuleId, and
 * GetRuleDescriptions reads every stored record back into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace FileJugglerCore.State.LiteDb.RuleDescriptions
{
    /// <summary>Maps rule ids to descriptions, also of rules since deleted, for the log.</summary>
    public interface IRuleDescriptionsEnumerator
    {
        Dictionary<Guid, string> GetRuleDescriptions();
    }

    public class LiteDbRuleDescriptions : IRuleDescriptionsEnumerator
    {
        private readonly ILiteCollection<BsonDocument> collection;

        public LiteDbRuleDescriptions(LiteDatabase database)
        {
            collection = database.GetCollection("ruledescriptions");
        }

        public Dictionary<Guid, string> GetRuleDescriptions()
        {
            return collection.FindAll().ToDictionary(d => d["_id"].AsGuid, d => d["description"].AsString);
        }

        public void Update(IEnumerable<Rule> rules)
        {
            foreach (var rule in rules)
            {
                // An upsert replaces the description of a known rule and never removes a record,
                // so rules missing from the list keep their last description. A null Description
                // is stored as empty text.
                collection.Upsert(new BsonDocument { ["_id"] = rule.RuleId, ["description"] = rule.Description ?? "" });
            }
        }
    }
}
