/*
 * Base class for tree view items. It holds the parent link, the child collection and the expanded,
 * selected and dragged flags, and raises PropertyChanged for each flag so that bound TreeView
 * items follow them. Expanding an item also expands every ancestor.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using FileJugglerCore.Annotations;

namespace FileJuggler.ViewModels
{
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once and never replaced, so bindings to Children stay valid.
        /// </summary>
        private readonly ObservableCollection<TreeViewItemViewModel> children;

        private bool isExpanded;
        private bool isSelected;

        protected TreeViewItemViewModel(TreeViewItemViewModel parent)
        {
            Parent = parent;

            children = new ObservableCollection<TreeViewItemViewModel>();        }

        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return children; }
        }
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            // Expansion passes upward even when the value is unchanged: each ancestor's setter
            // runs in turn until an item with no Parent is reached.
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (isExpanded && Parent != null)
                    Parent.IsExpanded = true;
            }
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;


                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Null for top-level items. ControllerViewModel's drag-and-drop uses this to choose
        /// between removing the item from the top level or from its parent group.
        /// </summary>
        public TreeViewItemViewModel Parent { get; set; }

        private bool dragged;
        public bool Dragged
        {
            get { return dragged; }
            // Unlike the other flags, this raises PropertyChanged on every set, even when the
            // value is the same.
            set
            {
                dragged = value;
                OnPropertyChanged("Dragged");
            }
        }



        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocatorAttribute]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
