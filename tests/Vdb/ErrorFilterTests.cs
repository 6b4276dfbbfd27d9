/*
 * Checks that Error keeps type filters and id filters apart. Disabling the
 * NetworkConnectionTimedOut type leaves the next type enabled and the same number enabled as an
 * id. Both settings are turned back on at the end, because these static filters would otherwise
 * carry into other tests.
 */
using Havok.Vdb;
using Xunit;

namespace DORVILIN.Tests.Vdb
{
    public class ErrorFilterTests
    {
        [Fact]
        public void TypesAndIdsAreFilteredSeparatelyAndCanBeEnabledAgain()
        {
            Error.SetTypeIsEnabled(Error.NetworkConnectionTimedOut, false);
            Error.SetIsEnabled(0xABCD0001u, false);

            Assert.False(Error.IsTypeEnabled(Error.NetworkConnectionTimedOut));
            Assert.True(Error.IsTypeEnabled(Error.NetworkConnectionTimedOut + 1));
            Assert.True(Error.IsEnabled((uint)Error.NetworkConnectionTimedOut));
            Assert.False(Error.IsEnabled(0xABCD0001u));

            Error.SetTypeIsEnabled(Error.NetworkConnectionTimedOut, true);
            Error.SetIsEnabled(0xABCD0001u, true);

            Assert.True(Error.IsTypeEnabled(Error.NetworkConnectionTimedOut));
            Assert.True(Error.IsEnabled(0xABCD0001u));
        }
    }
}
