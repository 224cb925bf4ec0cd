using System.Collections;
using System.Linq;
using System.Resources;
using RalraTia.Client.WPF.Logging;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Shell
{
    public class StartTests
    {
        [Fact]
        public void TheStartPageIsCompiledUnderTheNameThatAppsStartupUriResolvesTo()
        {
            // App.xaml's StartupUri "Views/MainWindow.xaml", from the application root, is the page
            // resource "views/mainwindow.baml" of the client assembly.
            var client = typeof(UILoggerProvider).Assembly;
            using var stream = client.GetManifestResourceStream("RalraTia.Client.WPF.g.resources");
            using var reader = new ResourceReader(stream);
            var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key);

            Assert.Contains("views/mainwindow.baml", names);
        }
    }
}
