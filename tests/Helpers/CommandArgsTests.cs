/*
 * Checks that an argument with braces, either an unknown dash-prefixed key or a stray value where
 * a key was expected, gives a non-fatal notice that quotes it verbatim and ends with a newline.
 */
using Obbelix.Helpers;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class CommandArgsTests
    {
        [Theory]
        [InlineData("-{0}", "Key \"{0}\" is unknown, ignored")]
        [InlineData("{x}", "Expected key, but found \"{x}\", ignored")]
        public void BraceInAnUnknownOrStrayArgumentGivesANotice(string arg, string notice)
        {
            var result = new CommandArgs().Parse(new[] { arg });

            Assert.False(result.IsFatalError);
            Assert.Equal(notice + System.Environment.NewLine, result.Notice);
        }
    }
}
