using System.Collections;
using System.Linq;
using System.Resources;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The start: App.xaml's StartupUri (view/window/LoginWindow.xaml) and the windows' generated
    /// /Ride;component/view/... URIs are found only where the compiled pages are named below src\.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void ProgramResourcesHoldTheLoginAndCashierWindowsWhereTheStartNamesThem()
        {
            var assembly = typeof(DecimalUtils).Assembly;
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("Ride.g.resources")))
            {
                var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.Contains("view/window/loginwindow.baml", names);
                Assert.Contains("view/window/touchscreenmainwindow.baml", names);
                Assert.DoesNotContain(names, n => n.StartsWith("src/"));
            }
        }
    }
}
