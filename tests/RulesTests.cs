/*
 * Unit-tests static helpers directly, without the site: distance, text-encoding conversion under
 * two configurations, seconds formatting, phone masking, string cutting and Unix time conversion.
 * The encoding test without isutf8 runs in a second AppDomain built over a temporary config file
 * and passes its results back through domain data.
 */
using System;
using System.IO;
using ALVENEX.handle;
using Xunit;

namespace ALVENEX.Tests
{
    public class RulesTests
    {
        [Fact]
        public void GetDistanceGivesOneDegreeOfLatitudeInMetres()
        {
            // One degree between the first and third arguments, with the second and fourth equal,
            // must give 111319.49 m to two decimals.
            Assert.Equal(111319.49, GeoBaiduPhone.GetDistance(30, 120, 31, 120), 2);
        }

        [Fact]
        public void MyCodeWithIsutf8OneReturnsTheTextAsItIs()
        {
            // Under the test host's own configuration, both directions return the input unchanged.
            Assert.Equal("中文", MyCode.gb2312_iso8859("中文"));
            Assert.Equal("中文", MyCode.iso8859_gb2312("中文"));
        }

        [Fact]
        public void MyCodeWithoutIsutf8ConvertsThroughGb2312Bytes()
        {
            // A domain of its own reads a config file without the isutf8 setting.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings/></configuration>");
            // ConfigurationFile gives the new domain a config whose appSettings is empty, while
            // ApplicationBase lets it load the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("unset", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // DoCallBack runs the static method inside the new domain, and its results come
                // back as strings through SetData and GetData.
                domain.DoCallBack(ConvertWithoutIsutf8);
                // The two characters become four single-byte characters, and converting those back
                // restores the text.
                Assert.Equal("\u00D6\u00D0\u00CE\u00C4", domain.GetData("iso"));
                Assert.Equal("中文", domain.GetData("back"));
            }
            finally
            {
                // Unloading the domain and deleting the file in finally cleans up even when an
                // assert fails.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        private static void ConvertWithoutIsutf8()
        {
            string iso = MyCode.gb2312_iso8859("中文");
            AppDomain.CurrentDomain.SetData("iso", iso);
            AppDomain.CurrentDomain.SetData("back", MyCode.iso8859_gb2312(iso));
        }

        [Theory]
        [InlineData(125, "00:02:05")]
        [InlineData(3600, "01:00:00")]
        [InlineData(3605, "01:00:05")]
        [InlineData(3725, "01:02:05")]
        [InlineData(360000, "100:00:00")]
        public void CalGivesHoursMinutesSeconds(int second, string expected)
        {
            // Hours are not capped: 360000 seconds is 100 hours, and 3725 splits into 1 h, 2 min
            // and 5 s.
            Assert.Equal(expected, funsub.cal(second));
        }

        [Fact]
        public void CalOfFractionalSecondsTruncatesEachPart()
        {
            Assert.Equal("01:30:00", funsub.cal(5400.0));
            // 7199.5 seconds shows as 01:59:59, so the half second is dropped rather than rounded
            // up to 02:00:00.
            Assert.Equal("01:59:59", funsub.cal(7199.5));
        }

        [Theory]
        [InlineData("13812345678", "138***45678")]
        [InlineData("0251", "025*")]
        [InlineData("123", "123")]
        [InlineData(null, "")]
        public void HidePhoneMasksTheFourthToSixthCharacters(string phone, string expected)
        {
            // Only characters 4 to 6 become asterisks: a four-character number masks just its
            // fourth, three characters or fewer stay as they are, and null gives an empty string.
            Assert.Equal(expected, funsub.HidePhone(phone));
        }

        [Theory]
        [InlineData("  abcdef ", 3, "abc")]
        [InlineData(" abc ", 5, "abc")]
        public void CutStringTrimsAndKeepsLenBytes(string str, int len, string expected)
        {
            // The input is trimmed before cutting, and a len beyond the trimmed length returns it
            // whole.
            Assert.Equal(expected, funsub.CutString(str, len));
        }

        [Fact]
        public void ConvertTimeRoundTrips()
        {
            DateTime dt = ConvertTime.ToDateTime(1700000000);
            Assert.Equal(1700000000, ConvertTime.To_time_t(dt));
            // 86400 seconds is one day after the epoch in UTC, and the result comes back converted
            // to local time.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), ConvertTime.ToDateTime(86400));
        }
    }
}
