/*
 * Edits a dictionary variable whose find/return pairs are shown as a collection of item view
 * models. Changes to that collection are copied into the variable's own Dictionary list. Both
 * collection changes and edits to any item's Find or Return raise PropertyChanged for Dictionary,
 * so listeners watch a single change signal.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsDictionaryVariableViewModel : FileContentsVariableBaseViewModel
    {
        private readonly FileContentsDictionaryVariable variable;

        public FileContentsDictionaryVariableViewModel(FileContentsDictionaryVariable variable) : base(variable)
        {
            this.variable = variable;
            Dictionary = new ObservableCollection<VariableDictionaryItemViewModel>();
            
            // Items are wrapped and subscribed before CollectionChanged is attached, so loading
            // them does not add them to the model a second time.
            foreach (var dictionaryItem in variable.Dictionary)
            {
                var itemViewModel = new VariableDictionaryItemViewModel(dictionaryItem);
                itemViewModel.PropertyChanged += DictionaryItemPropertyChanged;
                Dictionary.Add(itemViewModel);
            }

            Dictionary.CollectionChanged += DictionaryOnCollectionChanged;
        }


        /// <summary>
        /// Turns an edit inside any item into a change of the whole Dictionary property.
        /// </summary>
        void DictionaryItemPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            OnPropertyChanged("Dictionary");
        }

        /// <summary>
        /// Add subscribes to each new item and appends its entry to the model. Remove deletes the
        /// matching entries. Replace puts each new entry at the old entry's index, so replacing the
        /// row at index 1 keeps it at index 1. Other actions, such as Reset or Move, clear the
        /// model's list and refill it in the current order.
        /// </summary>
        void DictionaryOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        var viewModel = (VariableDictionaryItemViewModel) newItem;
                        viewModel.PropertyChanged += DictionaryItemPropertyChanged;

                        variable.Dictionary.Add(viewModel.GetDictionaryItem());
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        variable.Dictionary.Remove(((VariableDictionaryItemViewModel) oldItem).GetDictionaryItem());
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                {
                    for (var i = 0; i < notifyCollectionChangedEventArgs.OldItems.Count; i++)
                    {
                        var oldItem = (VariableDictionaryItemViewModel) notifyCollectionChangedEventArgs.OldItems[i];
                        var newItem = (VariableDictionaryItemViewModel) notifyCollectionChangedEventArgs.NewItems[i];

                        var oldPos = variable.Dictionary.IndexOf(oldItem.GetDictionaryItem());
                        variable.Dictionary.Remove(oldItem.GetDictionaryItem());
                        newItem.PropertyChanged += DictionaryItemPropertyChanged;
                        variable.Dictionary.Insert(oldPos, newItem.GetDictionaryItem());
                    }
                    break;
                }

                default:
                    variable.Dictionary.Clear();
                    foreach (var dictionaryItemViewModel in Dictionary)
                    {
                        dictionaryItemViewModel.PropertyChanged -= DictionaryItemPropertyChanged;
                        dictionaryItemViewModel.PropertyChanged += DictionaryItemPropertyChanged;
                        variable.Dictionary.Add(dictionaryItemViewModel.GetDictionaryItem());
                    }
                    break;
            }

            // Raised after every kind of change, so listeners are told whichever action occurred.
            OnPropertyChanged("Dictionary");
        }
        
        public ObservableCollection<VariableDictionaryItemViewModel> Dictionary { get; set; }
    }
}
