/*
 * Searches the log collection of the shared configuration database and keeps up to a limit of
 * matching entries in memory for paging. The filter text is split into alternatives. Each
 * alternative becomes case-insensitive LIKE clauses on the message and the file, plus exact
 * matches on the ids of rules whose description contains it. All clauses are joined with OR, and
 * results are sorted by time before the limit applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FileJugglerCore.State.LiteDb;
using LiteDB;

namespace FileJugglerCore.Log
{
    public class LiteDbLogQueryFilter
    {
        /// <summary>Newest first when true.</summary>
        public bool OrderDescending { get; set; }

        /// <summary>
        /// Text to find, alternatives separated by " OR ". An entry matches an alternative when its
        /// message or file contains it, or its rule's description contains it (case ignored).
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>Runs a log search on the configuration database and pages through its results.</summary>
    public class LiteDbLogQuery
    {
        private readonly List<BsonDocument> results;

        public LiteDbLogQuery(LiteDbLogQueryFilter filter, int limit, Dictionary<Guid, string> ruleDescriptions)
        {
            var log = LiteDbDatabase.Current.GetCollection(LiteDbSink.CollectionName);
            var query = log.Query();

            if (!string.IsNullOrEmpty(filter.Message))
            {
                var clauses = new List<string>();
                var parameters = new List<BsonValue>();
                // " OR " is case-sensitive and needs the spaces: "scan OR move" gives two
                // alternatives, but "scan or move" gives one. Blank parts are dropped.
                foreach (var alternative in filter.Message.Split(new[] { " OR " }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0))
                {
                    string pattern = "%" + alternative.ToLowerInvariant() + "%";
                    // Both clauses use the index that the following Add fills, so @0 binds the
                    // first alternative's pattern.
                    clauses.Add($"LOWER(_m) LIKE @{parameters.Count}");
                    clauses.Add($"LOWER($.file) LIKE @{parameters.Count}");
                    parameters.Add(pattern);
                    foreach (var rule in ruleDescriptions.Where(d => d.Value != null && d.Value.IndexOf(alternative, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        clauses.Add($"$.rule = @{parameters.Count}");
                        // The Guid is compared as text, matching the string form that rule
                        // properties take in stored entries.
                        parameters.Add(rule.Key.ToString());
                    }
                }
                // There are no clauses only when every alternative was blank, and in that case the
                // query stays unfiltered.
                if (clauses.Count > 0)
                {
                    query = query.Where(BsonExpression.Create(string.Join(" OR ", clauses), parameters.ToArray()));
                }
            }

            query = filter.OrderDescending ? query.OrderByDescending("_t") : query.OrderBy("_t");
            results = query.Limit(limit).ToList();
        }

        public int Count => results.Count;

        public List<BsonDocument> GetResults(int skip, int take)
        {
            return results.Skip(skip).Take(take).ToList();
        }
    }
}
