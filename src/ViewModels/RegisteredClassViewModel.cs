/*
 * Describes a registered class for grouped, ordered lists: its Type, display Name, Group and two
 * sort keys.
 */
using System;
using System.ComponentModel;

namespace FileJuggler.ViewModels
{
	public class RegisteredClassViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Chains to the four-argument constructor and then sets GroupOrder; with the other
		/// constructor, GroupOrder stays 0.
		/// </summary>
		public RegisteredClassViewModel(Type type, string name, int groupOrder, string group, int order)
			: this(type, name, group, order)
		{
			this.GroupOrder = groupOrder;
		}

		public RegisteredClassViewModel(Type type, string name, string group, int order)
		{
			this.Type = type;
			this.Name = name;
			this.Group = group;
			this.Order = order;
		}

		public string Group { get; protected set; }

		public string Name { get; protected set; }

		/// <summary>
		/// The only property with a public setter, so code outside the class hierarchy can move an
		/// entry's group in the ordering.
		/// </summary>
		public int GroupOrder { get; set; }

		public int Order { get; protected set; }

		public Type Type { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
