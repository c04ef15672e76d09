/*
 * Exercises the static argument scanners on Program and the quote stripping in TaskProxy against
 * small argument arrays, checking that missing values come back as empty strings rather than null.
 */
using Xunit;

namespace BelneLia.TorroRex.TaskWorker.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void OptionValueIsTheNextArgumentAndEmptyWhenAbsentOrLast()
        {
            // An option's value is the argument after its switch; when the switch is last or
            // absent, the result is an empty string.
            Assert.Equal("key", Program.LookForLicenseKey(new[] { "/c", "case.xml", "A", "/L", "key" }));
            Assert.Equal(string.Empty, Program.LookForLicenseKey(new[] { "/c", "case.xml", "A", "/l" }));
            Assert.Equal(string.Empty, Program.LookForLicenseKey(new[] { "/c", "case.xml", "A" }));
            // The /a switch sits before the case file here, so the scan does not rely on a fixed
            // position.
            Assert.Equal("lib", Program.LookForAssemblyPath(new[] { "/c", "/a", "lib", "case.xml" }));
            Assert.Equal(string.Empty, Program.LookForAssemblyPath(new[] { "/c", "case.xml", "A", "/a" }));
        }

        [Fact]
        public void PropertyTableOnlyNeedsNoValueAndRecutDataIsTheFourthArgument()
        {
            // /P takes no value, so its presence alone gives true.
            Assert.True(Program.LookForPropertyTableOnly(new[] { "/c", "case.xml", "A", "/P" }));
            Assert.False(Program.LookForPropertyTableOnly(new[] { "/c", "case.xml", "A" }));
            // The recut output path is positional, the fourth argument; with only three arguments
            // the result is empty.
            Assert.Equal("out.xml", Program.LookForRecutAssayXmlData(new[] { "/recut", "case.xml", "A", "out.xml" }));
            Assert.Equal(string.Empty, Program.LookForRecutAssayXmlData(new[] { "/recut", "case.xml", "A" }));
        }

        [Fact]
        public void RemoveQuotationStripsOneQuoteAtEachEnd()
        {
            TaskProxy proxy = new TaskProxy();
            // At most one quote is removed at each end, so "a\"\"" keeps its inner quote, and a
            // lone quote, being both first and last character, leaves an empty string.
            Assert.Equal("a b", proxy.RemoveQuotation("\"a b\""));
            Assert.Equal("a\"", proxy.RemoveQuotation("a\"\""));
            Assert.Equal(string.Empty, proxy.RemoveQuotation("\""));
        }
    }
}
