/*
 * Keeps a tree's item collection in step with a collection of rule items. Every change of the
 * model collection (add, insert, remove, move, replace, reset) is repeated on the tree collection
 * at the same positions, with CreateViewModel making the tree items for new rule items. The model
 * may change on any thread; the tree collection is changed on the thread that built the mapper.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using FileJugglerCore;
using FileJugglerCore.CustomCollections;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public class RuleItemsCollectionMapper
    {
        private readonly AsyncObservableCollection<RuleItem> model;
        private readonly ObservableCollection<TreeViewItemViewModel> tree;
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public RuleItemsCollectionMapper(AsyncObservableCollection<RuleItem> model, ObservableCollection<TreeViewItemViewModel> tree)
        {
            this.model = model;
            this.tree = tree;
            model.CollectionChanged += ModelChanged;
        }

        public event Func<RuleItem, TreeViewItemViewModel> CreateViewModel;

        private void ModelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(() => ModelChanged(sender, e)));
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        tree.Insert(e.NewStartingIndex + i, CreateViewModel((RuleItem)e.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (var i = 0; i < e.OldItems.Count; i++)
                    {
                        tree.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    tree.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        tree[e.NewStartingIndex + i] = CreateViewModel((RuleItem)e.NewItems[i]);
                    }
                    break;
                default:
                    tree.Clear();
                    foreach (var ruleItem in model)
                    {
                        tree.Add(CreateViewModel(ruleItem));
                    }
                    break;
            }
        }
    }
}
