/*
 * Base for view models that raise PropertyChanged by property name for WPF bindings.
 */
using System.ComponentModel;

namespace FileJuggler.ViewModels
{
	public abstract class BaseViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The delegate is copied to a local first, so a handler removed between the null check and
		/// the call can't cause a null reference.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
