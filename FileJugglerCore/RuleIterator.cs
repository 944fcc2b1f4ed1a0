using System;
using System.Collections.Generic;
using System.Linq;

namespace FileJugglerCore
{
    public static class RuleIterator
    {
        /// <summary>The rules in the items and, depth first, in their groups; only enabled ones when enabledOnly.</summary>
        public static IEnumerable<Rule> GetRules(IEnumerable<RuleItem> ruleItems, bool enabledOnly)
        {
            foreach (var item in ruleItems.ToList())
            {
                if (item is Rule rule)
                {
                    if (!enabledOnly || rule.Enabled) yield return rule;
                }
                else if (item is RuleGroup group)
                {
                    foreach (var child in GetRules(group.Rules, enabledOnly)) yield return child;
                }
            }
        }

        /// <summary>The rules whose conditions or actions use the variable.</summary>
        public static IEnumerable<Rule> GetRulesUsingVariable(IEnumerable<RuleItem> ruleItems, Guid variableId)
        {
            return GetRules(ruleItems, false).Where(r => r.GetUsedVariableIds().Contains(variableId));
        }
    }
}
