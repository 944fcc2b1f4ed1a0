/*
 * Wraps one find/return entry of a dictionary variable so that its Find and Return texts can be
 * edited with change notification, writing straight through to the underlying item.
 */
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class VariableDictionaryItemViewModel : BaseViewModel
    {
        private VariableDictionaryItem dictionaryItem;

        /// <summary>
        /// Creates its own empty item, so a new view model always has an entry to write to.
        /// </summary>
        public VariableDictionaryItemViewModel()
        {
            dictionaryItem = new VariableDictionaryItem();
        }

        public VariableDictionaryItemViewModel(VariableDictionaryItem dictionaryItem)
        {
            this.dictionaryItem = dictionaryItem;
        }

        public string Find
        {
            get { return dictionaryItem.Find; }
            set
            {
                dictionaryItem.Find = value;
                OnPropertyChanged("Find");
            }
        }

        public string Return
        {
            get { return dictionaryItem.Return; }
            set
            {
                dictionaryItem.Return = value;
                OnPropertyChanged("Return");
            }
        }

        /// <summary>
        /// Returns the wrapped instance itself, not a copy; the dictionary variable view model uses
        /// it to add, remove and locate entries in the variable's list.
        /// </summary>
        public VariableDictionaryItem GetDictionaryItem()
        {
            return dictionaryItem;
        }
    }
}
