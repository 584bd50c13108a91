/*
 * Pins down VersionInfo, whose parts are product, hardware, software, revision and modification.
 * The tests cover parsing from text, including a legacy HTM_V number, and from eight bytes, along
 * with the canonical text form and equality. They also cover the two comparisons, which order by
 * software, then revision.
 */
using Obbelix.Helpers;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class VersionInfoTests
    {
        [Theory]
        [InlineData("001-02.003-04.05", "001-02.003-04.0005")]
        [InlineData("  123-45.678-90.1234 ", "123-45.678-90.1234")]
        [InlineData("firmware 010-01.100-00.0000 build", "010-01.100-00.0000")]
        [InlineData("12 then 999-99.999-99.9999", "999-99.999-99.9999")]
        [InlineData("HTM_V12", "12")]
        public void ParsesTextForms(string text, string expected)
        {
            // The modification is padded to four digits and surrounding text is dropped. A full
            // version anywhere in the text wins over a bare leading number.
            Assert.Equal(expected, VersionInfo.Parse(text).ToString());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("   ")]
        [InlineData("000-02.003-04.05")]     // product below 1
        [InlineData("001-00.003-04.05")]     // hardware below 1
        [InlineData("001-02.003-04.5")]      // modification needs two digits
        [InlineData("001-02.003-04.12345")]  // and at most four
        [InlineData("001.02.003-04.05")]     // wrong separator
        [InlineData("HTM_Vx12")]             // legacy marker must be followed by digits
        [InlineData("HTM_V0")]               // legacy number below 1
        [InlineData("HTM_V1000")]            // and above 999
        public void RejectsBadText(string text)
        {
            Assert.Null(VersionInfo.Parse(text));
        }

        [Fact]
        public void BinaryFormRoundTripsAndRejectsOutOfRange()
        {
            var version = VersionInfo.Parse("123-45.678-90.1234");
            byte[] raw = version.ToBinary();

            // ToBinary gives eight bytes, and parsing them gives back an equal version. An
            // all-zero array and a read from offset 1 both give null.
            Assert.Equal(new byte[] { 123, 0, 45, 0x04, 0xA6, 0x02, 90, 0xD2 }, raw);
            Assert.Equal(version, VersionInfo.Parse(raw));
            Assert.Null(VersionInfo.Parse(new byte[8]));
            Assert.Null(VersionInfo.Parse(raw, 1));
        }

        [Theory]
        [InlineData("001-02.003-04.05", "001-02.003-04.0005", true)]
        [InlineData("001-02.003-04.05", "001-02.003-05.0005", false)]
        [InlineData("001-02.003-04.05", "002-02.003-04.0005", false)]
        public void EqualityComparesEveryPart(string a, string b, bool equal)
        {
            // Two-digit and four-digit modifications of the same value are equal, while a changed
            // revision or product is not.
            Assert.Equal(equal, VersionInfo.Parse(a).Equals(VersionInfo.Parse(b)));
        }

        [Theory]
        [InlineData(100, null, 0)]
        [InlineData(99, null, 1)]
        [InlineData(101, null, -1)]
        [InlineData(100, 4, 1)]
        [InlineData(100, 5, 0)]
        [InlineData(100, 6, -1)]
        public void ComparesSoftwareThenRevision(int software, int? revision, int sign)
        {
            // Against software 100, revision 5, the sign is this version minus the argument: 99
            // gives +1 and 101 gives -1. A null revision compares software only, while revision 4
            // gives +1 and 6 gives -1.
            var version = VersionInfo.Parse("010-01.100-05.0000");
            Assert.Equal(sign, System.Math.Sign(version.SoftwareCompare(software, revision)));
        }

        [Theory]
        [InlineData("010-01.200-00.0007", -1)]
        [InlineData("010-01.100-05.0007", 0)]
        [InlineData("010-01.100-04.0007", 1)]
        [InlineData("010-02.100-05.0007", null)]  // other hardware
        [InlineData("011-01.100-05.0007", null)]  // other product
        [InlineData("010-01.100-05.0008", null)]  // other modification
        public void CompareOnlyWithinTheSameHardware(string other, int? sign)
        {
            // Compare gives null unless product, hardware and modification all match. Otherwise
            // software 200 makes this version older (-1), and revision 4 makes it newer.
            int? result = VersionInfo.Parse("010-01.100-05.0007").Compare(VersionInfo.Parse(other));
            Assert.Equal(sign, result.HasValue ? System.Math.Sign(result.Value) : (int?)null);
        }
    }
}
