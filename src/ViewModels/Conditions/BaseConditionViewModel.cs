/*
 * Builds the tree of editable conditions. Each BaseConditionViewModel wraps one condition, offers
 * the registered condition types to switch between, and hosts an editor made by reflection from
 * AppConfig.ConditionViewModels. Nodes for all/any lists get one child node per contained
 * condition plus a trailing AddConditionDummy node. Edits move upward: an editor calls
 * DescendantChanged on its node, and any property change on a child node calls ChildrenChanged on
 * its parent, which rebuilds that list's Conditions from the child nodes. The other classes are
 * the date, extension, name and size editors and the label items their drop-downs bind to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FileJugglerCore;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    /// <summary>
    /// Base for condition editors. Every property change first tells the owning node, so the change
    /// can travel on up the tree, and then raises the editor's own event.
    /// </summary>
    public abstract class DescendantConditionViewModel : BaseViewModel
    {
        private BaseCondition condition;
        private BaseConditionViewModel parentViewModel;

        public DescendantConditionViewModel(BaseCondition condition, BaseConditionViewModel parentViewModel)
        {
            this.condition = condition;
            this.parentViewModel = parentViewModel;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            parentViewModel.DescendantChanged();
            base.OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Edits the number and interval of a date-based condition. The modified, created and accessed
    /// variants below share this code unchanged.
    /// </summary>
    public class FileDateViewModel : DescendantConditionViewModel
    {
        private readonly FileDate fileDate;
        private FileDateIntervalEnumComboboxItem fileDateIntervalItem;
        private readonly BindingList<FileDateIntervalEnumComboboxItem> fileDateIntervalItems = new BindingList<FileDateIntervalEnumComboboxItem>();

        public FileDateViewModel(FileDate condition, BaseConditionViewModel parentViewModel)
            : base(condition, parentViewModel)
        {
            fileDate = condition;
            // Only these four intervals are offered. If the condition holds a value matching none
            // of them, fileDateIntervalItem stays null and the drop-down opens with nothing
            // selected.
            fileDateIntervalItems.Add(new FileDateIntervalEnumComboboxItem {FileDateInterval = FileDateIntervalEnum.Hours, Name = "Hours"});
            fileDateIntervalItems.Add(new FileDateIntervalEnumComboboxItem {FileDateInterval = FileDateIntervalEnum.Days, Name = "Days"});
            fileDateIntervalItems.Add(new FileDateIntervalEnumComboboxItem {FileDateInterval = FileDateIntervalEnum.Weeks, Name = "Weeks"});
            fileDateIntervalItems.Add(new FileDateIntervalEnumComboboxItem {FileDateInterval = FileDateIntervalEnum.Months, Name = "Months"});

            foreach (FileDateIntervalEnumComboboxItem item in fileDateIntervalItems)
            {
                if (item.FileDateInterval == fileDate.FileDateInterval)
                {
                    fileDateIntervalItem = item;
                }
            }
        }

        public BindingList<FileDateIntervalEnumComboboxItem> FileDateIntervalItems
        {
            get
            {
                return fileDateIntervalItems;
            }
        }

        public FileDateIntervalEnumComboboxItem FileDateIntervalItem
        {
            get
            {
                return fileDateIntervalItem;
            }
            set
            {
                fileDateIntervalItem = value;
                // Writes straight through to the condition, so the node's Condition is current
                // when the change is announced. A null item would throw here.
                fileDate.FileDateInterval = fileDateIntervalItem.FileDateInterval;
                OnPropertyChanged("FileDateIntervalItem");
            }
        }

        public int Number
        {
            get
            {
                return fileDate.Number;
            }
            set
            {
                // The number goes into the condition as given. The notification then reaches the
                // node and, through it, every list above.
                fileDate.Number = value;
                OnPropertyChanged("Number");
            }
        }
    }

    /// <summary>
    /// Gives FileDateModified its own editor type, with a constructor matching (FileDateModified,
    /// BaseConditionViewModel), the shape CreateDescendantViewModel looks up by argument types.
    /// </summary>
    public class FileDateModifiedViewModel : FileDateViewModel
    {
        public FileDateModifiedViewModel(FileDateModified condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
        }
    }

    /// <summary>
    /// Same pattern for the FileDateCreated condition type.
    /// </summary>
    public class FileDateCreatedViewModel : FileDateViewModel
    {
        public FileDateCreatedViewModel(FileDateCreated condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
        }
    }

    /// <summary>
    /// Same pattern for the FileDateAccessed condition type.
    /// </summary>
    public class FileDateAccessedViewModel : FileDateViewModel
    {
        public FileDateAccessedViewModel(FileDateAccessed condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
        }
    }

    /// <summary>
    /// Edits a text test on the file extension: one of five match kinds plus the expression text.
    /// </summary>
    class FileExtensionViewModel : DescendantConditionViewModel
    {
        private readonly FileExtension fileExtension;
        private ExpressionTypeItem expressionTypeItem;

        private readonly BindingList<ExpressionTypeItem> expressionTypeItems = new BindingList<ExpressionTypeItem>();

        public FileExtensionViewModel(FileExtension condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
            fileExtension = condition;
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.Is, Name = "Is"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.IsNot, Name = "Is not"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.Contains, Name = "Contains"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.DoesNotContain, Name = "Does not contain"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.MatchesRegularExpression, Name = "Matches regular expression"});

            // Selects the item whose kind matches the condition, so the drop-down opens on it. The
            // loop variable hides the field, which is why the assignment uses this.
            foreach (ExpressionTypeItem expressionTypeItem in expressionTypeItems)
            {
                if (expressionTypeItem.ExpressionType == condition.ExpressionType)
                {
                    this.expressionTypeItem = expressionTypeItem;
                }
            }
        }

        public BindingList<ExpressionTypeItem> ExpressionTypeItems
        {
            get
            {
                return expressionTypeItems;
            }
        }

        public ExpressionTypeItem ExpressionTypeItem
        {
            get
            {
                return expressionTypeItem;
            }
            set
            {
                expressionTypeItem = value;
                // The kind is read from the new item, so setting null throws before any change is
                // announced.
                fileExtension.ExpressionType = expressionTypeItem.ExpressionType;
                OnPropertyChanged("ExpressionTypeItem");
            }
        }

        public string Expression
        {
            get
            {
                return fileExtension.Expression;
            }
            set
            {
                fileExtension.Expression = value;
                OnPropertyChanged("Expression");
            }
        }
    }

    /// <summary>
    /// Pairs a text match kind with its label for the extension and name drop-downs.
    /// </summary>
    class ExpressionTypeItem
    {
        public TextSearchExpressionType ExpressionType { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The same editor as FileExtensionViewModel, bound to a FileName condition instead.
    /// </summary>
    class FileNameViewModel : DescendantConditionViewModel
    {
        private readonly FileName fileName;
        private ExpressionTypeItem expressionTypeItem;

        private readonly BindingList<ExpressionTypeItem> expressionTypeItems = new BindingList<ExpressionTypeItem>();

        public FileNameViewModel(FileName condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
            fileName = condition;
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.Is, Name = "Is"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.IsNot, Name = "Is not"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.Contains, Name = "Contains"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.DoesNotContain, Name = "Does not contain"});
            expressionTypeItems.Add(new ExpressionTypeItem {ExpressionType = TextSearchExpressionType.MatchesRegularExpression, Name = "Matches regular expression"});

            foreach (ExpressionTypeItem expressionTypeItem in expressionTypeItems)
            {
                if (expressionTypeItem.ExpressionType == condition.ExpressionType)
                {
                    this.expressionTypeItem = expressionTypeItem;
                }
            }
        }

        public BindingList<ExpressionTypeItem> ExpressionTypeItems
        {
            get
            {
                return expressionTypeItems;
            }
        }

        public ExpressionTypeItem ExpressionTypeItem
        {
            get
            {
                return expressionTypeItem;
            }
            set
            {
                expressionTypeItem = value;
                fileName.ExpressionType = expressionTypeItem.ExpressionType;
                OnPropertyChanged("ExpressionTypeItem");
            }
        }

        public string Expression
        {
            get
            {
                return fileName.Expression;
            }
            set
            {
                fileName.Expression = value;
                OnPropertyChanged("Expression");
            }
        }
    }

    /// <summary>
    /// One node in the condition tree. A null parent marks the root.
    /// </summary>
    public class BaseConditionViewModel : TreeViewItemViewModel
    {
        private readonly BindingList<RegisteredClassViewModel> registeredConditions = new BindingList<RegisteredClassViewModel>();
        /// <summary>
        /// Keyed by concrete condition type. Holds a clone of the last state of each type this node
        /// switched away from.
        /// </summary>
        private readonly Dictionary<Type, BaseCondition> conditionBackup = new Dictionary<Type, BaseCondition>();

        private BaseCondition condition;
        private int registeredConditionsSelectedIndex;
        private object descendantViewModel;
        /// <summary>
        /// Created once per node and appended after each rebuild, so the same add node survives
        /// type switches.
        /// </summary>
        private AddConditionDummy addConditionDummy;
        private bool isChild = true;

        public BaseConditionViewModel(BaseConditionViewModel parent, BaseCondition condition) : base(parent, false)
        {
            this.condition = condition;

            if (parent == null)
            {
                isChild = false;
            }

            for (int i = 0, n = AppConfig.RegisteredConditions.Count; i < n; i++)
            {
                RegisteredClass regCondition = AppConfig.RegisteredConditions[i];
                // The root may only be an all or any list, while child nodes are offered every
                // registered type. For example, with registered types [FileName, ConditionListAll,
                // ConditionListAny], the root lists two entries and a child lists three.
                if ((isChild) || (regCondition.Type == typeof(ConditionListAll)) || (regCondition.Type == typeof(ConditionListAny)))
                {
                    registeredConditions.Add(new RegisteredClassViewModel(regCondition));
                }

                if (regCondition.Type == this.condition.GetType())
                {
                    // For child nodes the two lists have the same order, so this index names the
                    // same type in both.
                    registeredConditionsSelectedIndex = AppConfig.RegisteredConditions.IndexOf(regCondition);
                }
            }

            CreateDescendantViewModel();
            // The add node must exist before UpdateChildren, which appends it as the last child.
            addConditionDummy = new AddConditionDummy(this);

            // Each child node's constructor builds its own children in turn, so the whole subtree
            // is created here.
            UpdateChildren();
        }

        public string Name
        {
            get
            {
                return condition.Name;
            }
        }

        public BaseCondition Condition
        {
            get
            {
                return condition;
            }
        }

        public BindingList<RegisteredClassViewModel> RegisteredConditions
        {
            get
            {
                return registeredConditions;
            }
        }

        public int RegisteredConditionsSelectedIndex
        {
            get
            {
                return registeredConditionsSelectedIndex;
            }
            set
            {
                // This setter has no same-value check. Selecting the current index again still
                // saves a backup and swaps in a clone of the condition.
                ChangeCurrentCondition(registeredConditions[value]);
                registeredConditionsSelectedIndex = value;
            }
        }

        public object DescendantViewModel
        {
            get
            {
                return descendantViewModel;
            }
        }

        public bool IsChild
        {
            get
            {
                return isChild;
            }
        }

        public bool IsList
        {
            get
            {
                // Exact type checks, so a subclass of either list type is not treated as a list.
                return (condition.GetType() == typeof(ConditionListAll)) || (condition.GetType() == typeof(ConditionListAny));
            }
        }

        private void ChangeCurrentCondition(RegisteredClassViewModel newConditionClass)
        {
            // Same backup rule as for actions: save a clone of the outgoing condition, then
            // restore a clone of the saved one or build a new one.
            conditionBackup[condition.GetType()] = (BaseCondition) condition.Clone();
            Type type = newConditionClass.Type;
            if (conditionBackup.ContainsKey(type))
            {
                condition = (BaseCondition) conditionBackup[type].Clone();
            }
            else
            {
                condition = (BaseCondition) Activator.CreateInstance(type);
            }

            // Children are rebuilt from the new condition. A list type gets its stored children
            // back; any other type leaves only an empty child collection.
            UpdateChildren();
            CreateDescendantViewModel();
            // On a child node, this raise makes the parent run ChildrenChanged, which puts the new
            // condition object into the parent's list in place of the old one.
            OnPropertyChanged("Condition");
            OnPropertyChanged("DescendantViewModel");
        }

        private void CreateDescendantViewModel()
        {
            Type viewModel = null;
            if (AppConfig.ConditionViewModels.ContainsKey(condition.GetType()))
            {
                viewModel = AppConfig.ConditionViewModels[condition.GetType()];
            }

            if (viewModel == null)
            {
                throw new Exception("No ViewModel found for this condition type:" + condition.GetType());
            }

            // No event is raised here. ChangeCurrentCondition raises DescendantViewModel right
            // after, and the constructor has no listeners yet.
            descendantViewModel = Activator.CreateInstance(viewModel, condition, this);
        }

        public void DescendantChanged()
        {
            // Because each property raise on a child node resyncs its parent, an edit in a deep
            // editor reaches every ancestor up to the root.
            OnPropertyChanged("DescendantViewModel");
        }

        private void UpdateChildren()
        {
            // Clearing first means each rebuild makes new child nodes, so state held by the old
            // nodes is not carried over.
            Children.Clear();
            if (!IsList)
            {
                return;
            }

            ConditionList conditionsList = (ConditionList) condition;
            foreach (BaseCondition childCondition in conditionsList.Conditions)
            {
                BaseConditionViewModel baseConditionViewModel = new BaseConditionViewModel(this, childCondition);
                Children.Add(baseConditionViewModel);
            }

            // The add node is the last child of every list node, after the real children.
            Children.Add(addConditionDummy);
        }

        /// <summary>
        /// Rebuilds the list's Conditions in child-node order. The add node is skipped by an exact
        /// type check.
        /// </summary>
        public void ChildrenChanged()
        {
            if (!IsList)
            {
                return;
            }

            ConditionList conditionsList = (ConditionList) condition;
            conditionsList.Conditions.Clear();

            foreach (TreeViewItemViewModel baseConditionViewModel in Children)
            {
                if (baseConditionViewModel.GetType() == typeof(BaseConditionViewModel))
                {
                    BaseConditionViewModel item = (BaseConditionViewModel) baseConditionViewModel;
                    conditionsList.Conditions.Add(item.Condition);
                }
            }

            // Raising this on a child node calls its own parent's ChildrenChanged, so the resync
            // climbs to the root.
            OnPropertyChanged("Children");
        }

        public void CreateChildCondition()
        {
            if (!IsList)
            {
                return;
            }

            // New children start as a file-name condition.
            FileName newCondition = new FileName();

            ConditionList conditionsList = (ConditionList) condition;
            // The model is changed first and the nodes are then rebuilt from it, so the model's
            // order drives the tree.
            conditionsList.Conditions.Add(newCondition);

            UpdateChildren();
            OnPropertyChanged("Children");
        }

        public void DeleteChildCondition(BaseConditionViewModel baseConditionViewModel)
        {
            if (!IsList)
            {
                return;
            }

            ConditionList conditionsList = (ConditionList) condition;
            // The condition is dropped from the model, and the nodes are rebuilt from what
            // remains.
            conditionsList.Conditions.Remove(baseConditionViewModel.Condition);

            UpdateChildren();
            OnPropertyChanged("Children");
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            if (isChild)
            {
                // This cast holds because the constructor only takes a BaseConditionViewModel as
                // parent, and only nodes built with a parent get here.
                BaseConditionViewModel parentViewModel = (BaseConditionViewModel) Parent;
                parentViewModel.ChildrenChanged();
            }

            base.OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Edits a size threshold: larger or smaller than a number in a chosen unit.
    /// </summary>
    public class FileSizeViewModel : DescendantConditionViewModel
    {
        private readonly FileSize fileSize;
        private SizeExpressionTypeItem sizeExpressionTypeItem;
        private FileSizeUnitItem sizeUnitItem;

        private readonly BindingList<SizeExpressionTypeItem> sizeExpressionTypeItems = new BindingList<SizeExpressionTypeItem>();
        private readonly BindingList<FileSizeUnitItem> sizeUnitItems = new BindingList<FileSizeUnitItem>();

        public FileSizeViewModel(FileSize condition, BaseConditionViewModel parentViewModel) : base(condition, parentViewModel)
        {
            fileSize = condition;

            // Each list is filled and its current item is picked from the condition. If the
            // condition's value matches no item, the selection stays null.
            EnumSizeExpressionTypes();
            EnumSizeUnits();
        }

        private void EnumSizeExpressionTypes()
        {
            sizeExpressionTypeItems.Add(new SizeExpressionTypeItem {FileSizeExpression = FileSizeExpression.LargerThan, Name = "Larger than"});
            sizeExpressionTypeItems.Add(new SizeExpressionTypeItem {FileSizeExpression = FileSizeExpression.SmallerThan, Name = "Smaller than"});

            foreach (SizeExpressionTypeItem item in sizeExpressionTypeItems)
            {
                if (item.FileSizeExpression == fileSize.ExpressionType)
                {
                    sizeExpressionTypeItem = item;
                }
            }
        }

        public BindingList<SizeExpressionTypeItem> SizeExpressionTypeItems
        {
            get
            {
                return sizeExpressionTypeItems;
            }
        }

        public SizeExpressionTypeItem SizeExpressionTypeItem
        {
            get
            {
                return sizeExpressionTypeItem;
            }
            set
            {
                sizeExpressionTypeItem = value;
                fileSize.ExpressionType = value.FileSizeExpression;
                OnPropertyChanged("SizeExpressionTypeItem");
            }
        }

        private void EnumSizeUnits()
        {
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Bytes, Name = "Bytes"});
            // These are only labels; how each unit converts to bytes is decided by the FileSize
            // condition.
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Kilobytes, Name = "Kb"});
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Megabytes, Name = "Mb"});
            sizeUnitItems.Add(new FileSizeUnitItem {FileSizeUnit = FileSizeUnit.Gigabytes, Name = "Gb"});

            foreach (FileSizeUnitItem item in sizeUnitItems)
            {
                if (item.FileSizeUnit == fileSize.Unit)
                {
                    sizeUnitItem = item;
                }
            }
        }

        public BindingList<FileSizeUnitItem> FileSizeUnitItems
        {
            get
            {
                return sizeUnitItems;
            }
        }

        public FileSizeUnitItem FileSizeUnitItem
        {
            get
            {
                return sizeUnitItem;
            }
            set
            {
                sizeUnitItem = value;
                // A null item throws here before the condition changes.
                fileSize.Unit = value.FileSizeUnit;
                OnPropertyChanged("FileSizeUnitItem");
            }
        }

        public int Size
        {
            get
            {
                return fileSize.Size;
            }
            set
            {
                // Stored as an int in the chosen unit. The notification travels up through the
                // owning node like every other edit.
                fileSize.Size = value;
                OnPropertyChanged("Size");
            }
        }
    }
}
