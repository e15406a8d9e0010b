using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("host")]
    public class LoadTests : HostTests
    {
        public LoadTests(HostFixture fixture) : base(fixture) { }

        [Fact]
        public void Load_BindsSettingsMakesCallbacksAndSetsUpExistingMetaManager()
        {
            Assert.Contains("[Info   :MixAndMatchCosmetics] MixAndMatchCosmetics 1.1.1 loaded. Lobby tag: -MixAndMatch1.1",
                Fixture.Log.ToString());
            Assert.True(Setting("Enable mix and match").Value);
            Assert.False(Fixture.Plugin.Config.Bind("General", "Unlock all cosmetics", true, "").Value);
            Assert.Equal("MixAndMatchCosmetics.Callbacks", Assert.Single(PhotonNetwork.CallbackTargets).name);
            // MetaManager existed before the load and had not started: Hat and Face stack, the mesh-switch tab doesn't.
            Assert.Equal(new[] { true, true, false }, Fixture.StackingAtLoad);
        }

        [Fact]
        public void LobbyGate_TagsThePhotonVersionOnce()
        {
            var version = Application.version;
            try
            {
                Application.version = "0.4.2";
                Assert.Equal("0.4.2-MixAndMatch1.1", DataDirector.PhotonVersionGet());
                Application.version = "0.4.2-MixAndMatch1.1";
                Assert.Equal("0.4.2-MixAndMatch1.1", DataDirector.PhotonVersionGet());
            }
            finally { Application.version = version; }
        }
    }
}
