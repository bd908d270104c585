using System.Text;
using Syvetix.EFP;
using Xunit;

// Company storage and the type and box caches are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syvetix.EFP.Tests
{
    static class TestXml
    {
        public static XmlDataProvider Load(string companies)
        {
            return new XmlDataProvider(Encoding.UTF8.GetBytes("<EFPData>" + companies + "</EFPData>"));
        }
    }
}
