/*
 * Folds child conditions into one result. All needs a non-empty list in which every child matches;
 * Any needs one matching child. Clone copies the whole child tree.
 */
using System.Collections.Generic;
using System.Linq;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    /// <summary>A list of child conditions. An empty list matches no file.</summary>
    public abstract class ConditionList : Condition
    {
        public List<Condition> Conditions { get; set; } = new List<Condition>();

        public override object Clone()
        {
            // MemberwiseClone alone would leave both copies sharing one list, so each child is
            // cloned, which recurses into nested lists.
            var clone = (ConditionList)base.Clone();
            clone.Conditions = Conditions.Select(c => (Condition)c.Clone()).ToList();
            return clone;
        }
    }

    /// <summary>Matches when all children match.</summary>
    public class ConditionListAll : ConditionList
    {
        public override ConditionResult Evaluate(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            // Without the Count check, All would be true for an empty list. Evaluation stops at
            // the first child that fails.
            return new ConditionResult(Conditions.Count > 0 && Conditions.All(c => c.Evaluate(fileInformation, logger).Result));
        }
    }

    /// <summary>Matches when any child matches.</summary>
    public class ConditionListAny : ConditionList
    {
        public override ConditionResult Evaluate(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            return new ConditionResult(Conditions.Any(c => c.Evaluate(fileInformation, logger).Result));
        }
    }
}
