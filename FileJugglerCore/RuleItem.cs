using System;

namespace FileJugglerCore
{
    /// <summary>An entry of the rule tree: a rule or a group of rule items.</summary>
    public abstract class RuleItem : ICloneable
    {
        public string Description { get; set; }

        public abstract object Clone();
    }
}
