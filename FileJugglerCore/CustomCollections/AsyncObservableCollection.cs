using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace FileJugglerCore.CustomCollections
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: its change events are raised on
    /// the synchronization context it was created on (the UI thread in the program), if there is one.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            OnContext(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            OnContext(() => base.OnPropertyChanged(e));
        }

        private void OnContext(System.Action raise)
        {
            if (context == null || SynchronizationContext.Current == context)
            {
                raise();
            }
            else
            {
                context.Send(_ => raise(), null);
            }
        }
    }
}
