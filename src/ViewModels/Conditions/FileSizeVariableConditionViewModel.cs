/*
 * Editor for a file size condition: two fixed option lists pair the model's comparison and unit
 * enums with display names, and the selected items and the size write straight through to the
 * model. The current model values pick the initial selections in the constructor.
 */
using System.ComponentModel;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    /// <summary>
    /// Display pairing for a comparison value; the same pattern is used for units below.
    /// </summary>
    public class SizeExpressionTypeItem
    {
        public FileSizeExpression FileSizeExpression { get; set; }
        public string Name { get; set; }
    }
    public class FileSizeUnitItem
    {
        public FileSizeUnit FileSizeUnit { get; set; }
        public string Name { get; set; }
    }
    public class FileSizeVariableConditionViewModel : ConditionViewModel
    {
        private readonly FileSizeVariableCondition fileSize;

        private readonly BindingList<SizeExpressionTypeItem> sizeExpressionTypeItems = new BindingList<SizeExpressionTypeItem>();
        private SizeExpressionTypeItem sizeExpressionTypeItem;
        private readonly BindingList<FileSizeUnitItem> sizeUnitItems = new BindingList<FileSizeUnitItem>();
        private FileSizeUnitItem sizeUnitItem;

        /// <summary>
        /// fileSize must be set first, since both option builders read the model's current values.
        /// </summary>
        public FileSizeVariableConditionViewModel(FileSizeVariableCondition condition, ViewModelServices viewModelServices) : base(condition, viewModelServices)
        {
            fileSize = condition;
            EnumSizeExpressionTypes();
            EnumSizeUnits();
        }

        /// <summary>
        /// Fills the comparison list and selects the item matching the model; a value not in the
        /// list leaves the selection null.
        /// </summary>
        private void EnumSizeExpressionTypes()
        {
            sizeExpressionTypeItems.Add(new SizeExpressionTypeItem {FileSizeExpression = FileSizeExpression.LargerThan, Name = "Larger than"});
            sizeExpressionTypeItems.Add(new SizeExpressionTypeItem {FileSizeExpression = FileSizeExpression.SmallerThan, Name = "Smaller than"});
            foreach (var expressionTypeItem in sizeExpressionTypeItems)
            {
                if (expressionTypeItem.FileSizeExpression == fileSize.ExpressionType)
                {
                    sizeExpressionTypeItem = expressionTypeItem;
                }
            }
        }
        public BindingList<SizeExpressionTypeItem> SizeExpressionTypeItems => sizeExpressionTypeItems;

        /// <summary>
        /// Assigning writes the enum into the model at once and raises a change that the owning
        /// switcher relays; the value is dereferenced, so it must not be null.
        /// </summary>
        public SizeExpressionTypeItem SizeExpressionTypeItem
        {
            get => sizeExpressionTypeItem;
            set
            {
                sizeExpressionTypeItem = value;
                fileSize.ExpressionType = value.FileSizeExpression;
                OnPropertyChanged(nameof(SizeExpressionTypeItem));
            }
        }

        /// <summary>
        /// Same pattern for units: four fixed entries, and the one matching the model's unit
        /// becomes the selection, or null if none does.
        /// </summary>
        private void EnumSizeUnits()
        {
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Bytes, Name = "Bytes"});
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Kb, Name = "Kb"});
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Mb, Name = "Mb"});
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Gb, Name = "Gb"});
            foreach (var unitItem in sizeUnitItems)
            {
                if (unitItem.FileSizeUnit == fileSize.Unit)
                {
                    sizeUnitItem = unitItem;
                }
            }
        }

        public BindingList<FileSizeUnitItem> FileSizeUnitItems => sizeUnitItems;

        public FileSizeUnitItem FileSizeUnitItem
        {
            get => sizeUnitItem;
            set
            {
                sizeUnitItem = value;
                fileSize.Unit = value.FileSizeUnit;
                OnPropertyChanged(nameof(FileSizeUnitItem));
            }
        }

        /// <summary>
        /// Passes the integer straight through to the model with no range check here.
        /// </summary>
        public int Size
        {
            get => fileSize.Size;
            set
            {
                fileSize.Size = value;
                OnPropertyChanged(nameof(Size));
            }
        }
    }
}
