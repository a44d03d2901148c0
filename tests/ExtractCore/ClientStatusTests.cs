using ExtractCore;
using ExtractCore.Clinical;
using Xunit;
using ClientStatus = ExtractCore.ClinicalSystem.ClientStatus;

namespace Tests.ExtractCore
{
    /// <summary>
    /// The helper sends ClientStatus.ToString() over the pipe and the App reads it back with
    /// ClientStatusFromString; the App counts a system as logged in when the LoggedIn flag is set.
    /// </summary>
    public class ClientStatusTests
    {
        /// <summary>
        /// Every driver reports a logged-in session as 3 (Connected, RUNNING | SHARED, ...), and
        /// ToString may give any name of a value, so each value must read back as itself.
        /// </summary>
        [Theory]
        [InlineData(1, false)]
        [InlineData(3, true)]
        public void StatusTheServiceSendsReadsBackAsItself(int value, bool loggedIn)
        {
            var sent = (ClientStatus)value;

            var read = ClinicalSystemAsync.ClientStatusFromString(sent.ToString());

            Assert.Equal(sent, read);
            Assert.Equal(loggedIn, read.HasFlag(ClientStatus.LoggedIn));
        }

        [Fact]
        public void UnknownStatusReadsAsLoggedOut()
        {
            Assert.Equal(ClientStatus.LoggedOut, ClinicalSystemAsync.ClientStatusFromString("Unheard"));
        }
    }
}
