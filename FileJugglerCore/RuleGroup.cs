using FileJugglerCore.CustomCollections;

namespace FileJugglerCore
{
    public class RuleGroup : RuleItem
    {
        public AsyncObservableCollection<RuleItem> Rules { get; set; } = new AsyncObservableCollection<RuleItem>();

        /// <summary>A group with the same description and a new, empty Rules list.</summary>
        public override object Clone()
        {
            return new RuleGroup { Description = Description };
        }
    }
}
