using NUnit.Framework;
namespace LanraRex.Tests
{
    public class SmokeTests
    {
        [Test]
        public void Runs() { Assert.Pass(); }
    }
}
