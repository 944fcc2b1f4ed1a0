/*
 * Button that carries two strings, a variable name and a group, as dependency properties so that
 * XAML can set, style or bind them.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileJuggler.Controls
{
	public class VariableButton : Button
	{
		/// <summary>
		/// Registered with a null default; the CLR wrapper below only forwards to GetValue and
		/// SetValue.
		/// </summary>
		public static readonly DependencyProperty VariableNameProperty =
			DependencyProperty.Register("VariableName", typeof(string), 
			typeof(VariableButton), new UIPropertyMetadata(null));

		public string VariableName
		{
			get
			{
				return (string)GetValue(VariableNameProperty);
			}

			set
			{
				SetValue(VariableNameProperty, value);
			}
		}

		/// <summary>
		/// Follows the same pattern as VariableName and also defaults to null.
		/// </summary>
		public static readonly DependencyProperty VariableGroupProperty =
			DependencyProperty.Register("VariableGroup", typeof(string),
			typeof(VariableButton), new UIPropertyMetadata(null));

		public string VariableGroup
		{
			get
			{
				return (string)GetValue(VariableGroupProperty);
			}

			set
			{
				SetValue(VariableGroupProperty, value);
			}
		}
	}
}
