/*
 * Tab whose constructor creates an empty map from rule view models to RuleTabItem tabs before
 * loading its XAML.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FileJuggler.ViewModels.RuleViewModels;

namespace FileJuggler.Controls
{
	/// <summary>
	/// Interaction logic for RuleListTab.xaml
	/// </summary>
	public partial class RuleListTab : TabItem
	{
		/// <summary>
		/// Each RuleViewModel key can map to at most one RuleTabItem.
		/// </summary>
		private readonly Dictionary<RuleViewModel, RuleTabItem> openedRules;

		public RuleListTab()
		{
			this.openedRules = new Dictionary<RuleViewModel, RuleTabItem>();
			InitializeComponent();
		}
	}
}
