using System.Collections.ObjectModel;

namespace FileJugglerCore.CustomCollections
{
    /// <summary>The observable collection the file list fills.</summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
    }
}
