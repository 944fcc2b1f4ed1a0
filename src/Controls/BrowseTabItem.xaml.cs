/*
 * Code-behind for a tab whose grid stacks folder, filter, files, actions and buttons rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileJuggler.Controls
{
    /// <summary>
    /// Interaction logic for BrowseTabItem.xaml
    /// </summary>
    public partial class BrowseTabItem : TabItem
    {
        public BrowseTabItem()
        {
            InitializeComponent();
        }

    }
}
