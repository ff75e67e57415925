using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Resto.Front.Api.PellaDex.Tests
{
    /// <summary>
    /// WPF does not run here, and Mono cannot load SettingsViewModel, which holds a WPF Window: the
    /// window's XAML is checked against the properties that the view models' sources declare.
    /// </summary>
    public class SettingsViewTests
    {
        private static string Source(params string[] path)
        {
            return Path.Combine(new[] { SourceTree.Root, "001_RestoFrontApiPellaDex", "src" }.Concat(path).ToArray());
        }

        private static string[] Properties(params string[] path)
        {
            return Regex.Matches(File.ReadAllText(Source(path)), @"public [\w<>]+ (\w+)\s*(\{|=>)").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
        }

        [Fact]
        public void ContentWindowHostsTheSettingsViewWhoseBindingsNameViewModelProperties()
        {
            Assert.Single(XDocument.Load(Source("Views", "ContentWindow.xaml")).Descendants().Where(x => x.Name.LocalName == "SettingsView"));
            var window = Properties("ViewModels", "SettingsViewModel.cs");
            var row = Properties("ViewModels", "DiscountBindingViewModel.cs");
            var item = Properties("Services", "Objects", "Item.cs");

            var checkedPaths = 0;
            foreach (var attribute in XDocument.Load(Source("Views", "SettingsView.xaml")).Descendants().Attributes())
            {
                var binding = Regex.Match(attribute.Value, @"^\{Binding (DataContext\.)?(\w+)");
                if (attribute.Name.LocalName.EndsWith("MemberPath") || attribute.Name.LocalName == "SelectedValuePath")
                    Assert.Contains(attribute.Value, item);
                else if (!binding.Success)
                    continue;
                // Inside the row template the context is the row, unless DataContext reaches the window's.
                else if (attribute.Parent.Ancestors().Any(x => x.Name.LocalName == "DataTemplate") && !binding.Groups[1].Success)
                    Assert.Contains(binding.Groups[2].Value, row);
                else
                    Assert.Contains(binding.Groups[2].Value, window);
                checkedPaths++;
            }
            Assert.Equal(12, checkedPaths);
        }
    }
}
