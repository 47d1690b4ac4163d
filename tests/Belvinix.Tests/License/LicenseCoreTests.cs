/*
 * Tests the license core in memory. It covers packets counting use against a limit and the states
 * that follow, CachedStorage writing through to a wrapped MemoryStorage, signing and tamper
 * detection, the text description, typed feature values, results, and client failure against an
 * unreachable server. NewLicense builds a license with one "Passes" packet whose limit and used
 * count are given.
 */
using System;
using System.Collections.Generic;
using ALVITIA.License.Core;
using ALVITIA.License.Core.Client;
using ALVITIA.License.Core.Cryptography;
using ALVITIA.License.Core.Server.Results;
using ALVITIA.License.Core.Server.Storage;
using Xunit;

namespace Belvinix.Tests.License
{
    public class LicenseCoreTests
    {
        private static SoftwareLicense NewLicense(int passLimit, int passesUsed)
        {
            var passes = new Packet { Code = "Passes", Name = "Проходы" };
            // The packet itself holds the limit, while CurrentState holds the count used so far.
            passes.SetInt(passLimit);
            passes.CurrentState.SetInt(passesUsed);
            var license = new SoftwareLicense { Id = 5, EndTime = new DateTime(2026, 12, 31) };
            license.Product.Code = "SkiBelvinix2";
            license.Packets.Add(passes);
            return license;
        }

        [Fact]
        public void CachedStorageCountsPacketUseIntoWrappedStore()
        {
            var store = new MemoryStorage();
            var cached = new CachedStorage(store);
            var license = NewLicense(20, 15);
            cached.Save(license);
            var packet = license.Packets[0];

            Assert.Equal(PacketState.Usable, packet.GetState());
            // IncrementPacket returns the packet with its count raised from 15 to 16, still
            // Usable; a second call brings it to 17 of 20, which is Attention.
            Assert.Equal(16, cached.IncrementPacket(license.Guid, packet.Guid).CurrentState.GetInt());
            Assert.Equal(PacketState.Usable, packet.GetState());
            cached.IncrementPacket(license.Guid, packet.Guid);
            Assert.Equal(PacketState.Attention, packet.GetState());
            // The wrapped store holds the same object under the lowercased product code, and an
            // unknown product returns null.
            Assert.Same(license, store.Get("skibelvinix2"));
            Assert.Null(cached.Get("Other"));
        }

        /// <summary>
        /// A packet whose use has reached its limit is Unusable, so a zero limit is Unusable even
        /// with no use; Usable is true only in the Usable state.
        /// </summary>
        [Theory]
        [InlineData(10, 10, PacketState.Unusable)]
        [InlineData(10, 8, PacketState.Usable)]
        [InlineData(0, 0, PacketState.Unusable)]
        public void PacketStateFollowsUse(int limit, int used, PacketState state)
        {
            var packet = NewLicense(limit, used).Packets[0];
            Assert.Equal(state, packet.GetState());
            Assert.Equal(state == PacketState.Usable, packet.Usable);
        }

        [Fact]
        public void SignedLicenseValidatesAndTamperingIsCaught()
        {
            var license = NewLicense(100, 0);
            // Signing with a new key pair lets Validate pass; changing EndTime afterwards makes
            // Validate throw with the hash profile in its message.
            license.Sign(new KeyPair());
            license.Validate();

            license.EndTime = license.EndTime.Value.AddYears(1);
            var e = Assert.Throws<LicenseException>(() => license.Validate());
            Assert.Contains(license.LicenseHashProfile, e.Message);
        }

        [Fact]
        public void DescriptionShowsEndDateAndUsedPackets()
        {
            // With 10 of 10 used, the description marks the packet as exhausted and also shows the
            // product code, the id and the end date.
            var text = NewLicense(10, 10).ToString();
            Assert.Contains("SkiBelvinix2 (# 5)", text);
            Assert.Contains("31.12.2026", text);
            Assert.Contains("ИСЧЕРПАН Проходы", text);
        }

        [Fact]
        public void FeatureRefusesValueOfOtherType()
        {
            var feature = new Feature { Value = "строка" };
            // Asking a string-valued feature for an int throws, and the message names both types.
            var e = Assert.Throws<ArgumentException>(() => feature.GetInt());
            Assert.Contains("String", e.Message);
            Assert.Contains("Int", e.Message);
        }

        [Fact]
        public void ResultIsSuccessUnlessMessageGiven()
        {
            Assert.True(new ResultBase().Success);
            Assert.False(new ResultBase("нет лицензии").Success);
        }

        [Fact]
        public void UnreachableServerFailsWithErrorStage()
        {
            // Nothing listens on port 1 of the local machine, so Connect fails without throwing:
            // it fires Before, End and Finally in that order, returns a message and leaves
            // SessionId null.
            var client = new ClientWorker("net.tcp://localhost:1/License");
            var stages = new List<OperationStage>();
            client.ServerOperation += (s, e) => stages.Add(e.Stage);

            var result = client.Connect();

            Assert.False(result.Success);
            Assert.False(string.IsNullOrEmpty(result.Message));
            Assert.Null(client.SessionId);
            Assert.Equal(new[] { OperationStage.Before, OperationStage.End, OperationStage.Finally }, stages.ToArray());
        }
    }
}
