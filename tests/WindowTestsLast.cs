using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("ConfigManager.Tests.WindowTestsLast", "ConfigManager.Tests")]

namespace ConfigManager.Tests
{
    /// <summary>
    /// Runs the classes that open and close the main window last: closing it shuts the process's
    /// DeviceManager down for good, as at the program's end, and no network scan starts after that.
    /// </summary>
    public class WindowTestsLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.EndsWith("." + nameof(StartTests)) || c.DisplayName.EndsWith("." + nameof(ToolsTests)));
        }
    }
}
