/*
 * Settings popup window whose constructor only loads its XAML markup.
 */
using System.Windows;

namespace Resto.Front.Api.PellaDex.Views
{
    public partial class ContentWindow : Window
    {
        public ContentWindow()
        {
            InitializeComponent();
        }
    }
}
