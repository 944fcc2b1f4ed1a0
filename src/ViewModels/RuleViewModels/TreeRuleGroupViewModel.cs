/*
 * A rule group in the rule tree. Its children mirror the group's Rules, index for index, each with
 * this group as its parent.
 */
using System;
using FileJugglerCore;

namespace FileJuggler.ViewModels.RuleViewModels
{
    /// <summary>
    /// Nested groups recurse: a RuleGroup child builds its own children in its constructor, so the
    /// whole subtree is built at once. Any other RuleItem type throws ArgumentException.
    /// </summary>
    public class TreeRuleGroupViewModel : TreeRuleItemViewModel
    {
        /// <summary>
        /// The initial children are added in Rules order before the mapper exists. Subscribing
        /// CreateChild to the mapper's CreateViewModel event gives the mapper the same factory that
        /// built the initial children.
        /// </summary>
        public TreeRuleGroupViewModel(RuleGroup ruleGroup, TreeViewItemViewModel parent, ViewModelServices viewModelServices) : base(ruleGroup, parent, viewModelServices)
        {
            RuleGroup = ruleGroup;

            foreach (var ruleItem in ruleGroup.Rules)
            {
                Children.Add(CreateChild(ruleItem));
            }
            var rulesToChildren = new RuleItemsCollectionMapper(ruleGroup.Rules, Children);
            rulesToChildren.CreateViewModel += CreateChild;
        }

        public RuleGroup RuleGroup { get; }

        private TreeViewItemViewModel CreateChild(RuleItem ruleItem)
        {
            if (ruleItem is Rule rule)
            {
                return new TreeRuleViewModel(rule, this, viewModelServices);
            }
            if (ruleItem is RuleGroup group)
            {
                return new TreeRuleGroupViewModel(group, this, viewModelServices);
            }
            throw new ArgumentException("Unexpected type", nameof(ruleItem));
        }
    }
}
