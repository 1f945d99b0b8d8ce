using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace AlraVan.Tests
{
    public class DeviceAndClockTests
    {
        [Fact]
        public void Generate_CreatesThenVerifiesBindingsAndExhaustsTrialWhenOneIsLostOrAltered()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var signature = Path.Combine(home, ".alravan", "device.sig");
            var token = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".alravan", "device.token");
            // Start from no bindings, so the first call counts as a new device.
            DeviceFingerprint.ClearAllBindings();

            var first = DeviceFingerprint.Generate();
            Assert.Equal(("NEW_DEVICE", false), (first.Confidence, first.TrialExhausted));
            // The signature path lies under the test root, so the user profile is redirected away
            // from the real home folder.
            Assert.StartsWith(TestEnvironment.Root, signature);
            Assert.True(File.Exists(signature) && File.Exists(token));

            var second = DeviceFingerprint.Generate();
            Assert.Equal(("VERIFIED", false, first.DeviceId), (second.Confidence, second.TrialExhausted, second.DeviceId));

            File.Delete(signature);
            var missing = DeviceFingerprint.Generate();
            Assert.True(missing.TrialExhausted && missing.HasChanged);
            Assert.Contains("缺失", missing.Message);
            // A lost signature is reported but not recreated.
            Assert.False(File.Exists(signature));

            DeviceFingerprint.ClearAllBindings();
            DeviceFingerprint.Generate();
            File.WriteAllText(token, "garbage");
            var altered = DeviceFingerprint.Generate();
            Assert.True(altered.TrialExhausted);
            Assert.Contains("篡改", altered.Message);
            DeviceFingerprint.ClearAllBindings();
        }

        [Fact]
        public void SyncFromHeaders_TakesFirstOffsetThenSmoothsSmallChangesAndJumpsPastSixtySeconds()
        {
            // The header states the server time lagging local time by serverBehindMs, so the
            // expected offset is about that lag; ±50 ms allows for time passing between calls.
            static void Sync(long serverBehindMs) => ClockSync.SyncFromHeaders(new Dictionary<string, string>
            {
                { "X-Server-Time", (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - serverBehindMs).ToString() }
            });
            ClockSync.Reset();

            Sync(10000);
            Assert.InRange(ClockSync.GetOffset(), 9950, 10050);
            Sync(12000);
            // A 2000 ms change is smoothed: 10000 + 0.3 × 2000 = 10600.
            Assert.InRange(ClockSync.GetOffset(), 10550, 10650);
            Sync(200000);
            Assert.InRange(ClockSync.GetOffset(), 199950, 200050);
            // An unparseable header leaves the offset unchanged.
            ClockSync.SyncFromHeaders(new Dictionary<string, string> { { "X-Server-Time", "soon" } });
            Assert.InRange(ClockSync.GetOffset(), 199950, 200050);
            ClockSync.Reset();
        }
    }
}
