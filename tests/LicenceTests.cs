using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Licensing;
using Xunit;

namespace BELTENIA.Tests
{
    /// <summary>
    /// The licence check as the plug-in asks it, and the rules it rests on that run without a
    /// signed licence.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void TheCheckRefusesOnThisMachine_AndAgainOnASecondCall()
        {
            Assert.True(Parameter_Security.IsVersionLimit());
            Assert.True(Parameter_Security.IsVersionLimit());
            Assert.True(Parameter_Security.IsStopDbClick());
        }

        [Fact]
        public void BuildLicenseKey_WrapsThirtyTwoHexDigitsWithDashesAt9_14_19_24()
        {
            string key = ProtectedLicenseProvider.BuildLicenseKey(false);
            Assert.Equal(56, key.Length);
            Assert.StartsWith("&#system;-X", key);
            Assert.EndsWith("&#system;Y", key);
            Assert.Equal(new[] { 9, 14, 19, 24 }, Enumerable.Range(0, key.Length).Where(i => key[i] == '-'));
            Assert.Matches("^[0-9A-F]{32}$", key.Substring(11, 35).Replace("-", ""));
            Assert.Equal(key, ProtectedLicenseProvider.BuildLicenseKey(false));
        }

        [Fact]
        public void ValidateKeyPattern_RefusesWhenTheMachineKeyIsNotTwentyNineCharacters()
        {
            // The hidden format strings are not decoded here, so the key built is not 29 long.
            ProtectedLicenseProvider.LicenseData2 licence = new ProtectedLicenseProvider.LicenseData2 { DefaultTitle = "AAAA-BBBB-CCCC-DDDD-EEEE-FFFF" };
            bool transfer = true, activation = true, registration = true, splash = true, about = true, reset = true;
            Assert.False(ProtectedLicenseProvider.ValidateKeyPattern(6, licence, ref transfer, ref activation, ref registration, ref splash, ref about, ref reset));
            Assert.False(transfer || activation || registration || splash || about || reset);
        }

        [Fact]
        public void ValidateLicenseFile_RefusesABadSignatureAndAShortBlob()
        {
            MemoryStream blob = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(blob))
            {
                writer.Write(4);
                writer.Write(new byte[] { 1, 2, 3, 4 });
                writer.Write(new byte[] { 5, 6, 7 });
            }
            ProtectedLicenseProvider.LicenseData2 licence = new ProtectedLicenseProvider.LicenseData2();
            Assert.False(licence.ValidateLicenseFile(blob.ToArray()));
            Assert.False(licence.ValidateLicenseFile(new byte[] { 1 }));
        }

        [Fact]
        public void BytesMatchAt_ComparesOnlyWithinBothArrays()
        {
            MethodInfo bytesMatchAt = typeof(ProtectedLicenseProvider).GetMethod("BytesMatchAt", BindingFlags.NonPublic | BindingFlags.Static);
            Func<byte[], byte[], int, int, int, bool> match = (e, s, x, y, count) => (bool)bytesMatchAt.Invoke(null, new object[] { e, s, x, y, count });
            byte[] nonce = { 1, 2, 3, 4 };
            byte[] reply = { 0, 2, 3, 4 };
            Assert.True(match(nonce, reply, 1, 1, 3));
            Assert.False(match(nonce, reply, 0, 0, 4));
            Assert.False(match(nonce, reply, 2, 1, 3));
            Assert.False(match(nonce, reply, 1, 2, 3));
            Assert.True(match(nonce, reply, 4, 4, 0));
        }

        [Fact]
        public void NextIntInRange_StaysWithinTheBounds_AndThrowsWhenTheyAreReversed()
        {
            ProtectedLicenseProvider provider = new ProtectedLicenseProvider();
            provider.SeedRandom(7);
            for (int i = 0; i < 1000; i++)
            {
                int value = provider.NextIntInRange(10, 12);
                Assert.InRange(value, 10, 12);
                Assert.InRange(provider.NextIntInRange(int.MinValue, int.MaxValue), int.MinValue, int.MaxValue);
            }
            Assert.Equal(5, provider.NextIntInRange(5, 5));
            Assert.Throws<Exception>(() => provider.NextIntInRange(5, 4));
        }

        [Fact]
        public void ParseDate_ReadsYearMonthDay_AndThrowsOnShortText()
        {
            ProtectedLicenseProvider.LicenseData usage = new ProtectedLicenseProvider.LicenseData();
            Assert.Equal(new DateTime(2026, 12, 14), usage.ParseDate("20261214"));
            Assert.ThrowsAny<ArgumentException>(() => usage.ParseDate("202612"));
        }

        [Fact]
        public void ToHexHash_GivesEmptyTextForEmptyInput()
        {
            Assert.Equal("", ProtectedLicenseProvider.ToHexHash(""));
            Assert.Equal("", ProtectedLicenseProvider.ToHexHash(null));
        }
    }
}
