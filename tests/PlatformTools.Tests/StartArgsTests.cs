using PlatformTools;
using Xunit;

namespace PlatformTools.Tests
{
    public class StartArgsTests
    {
        private sealed class Args : BelriniaStartArgs
        {
            public Args(params string[] args) : base(args) { }
            public string Login { get { return this["login"]; } }
            public int? Port { get { return SafeGetInt("port"); } }
            public bool Debug { get { return SafeGetBool("debug"); } }
        }

        [Fact]
        public void ReadsKeyValueArgumentsAsStringIntAndBool()
        {
            var args = new Args("login=terminal13", "port=5432", "debug=yes");
            Assert.Equal("terminal13", args.Login);
            Assert.Equal(5432, args.Port);
            Assert.True(args.Debug);
        }
    }
}
