/*
 * Settings view, a Grid whose constructor loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Resto.Front.Api.PellaDex.Views
{
    public partial class SettingsView : Grid
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
