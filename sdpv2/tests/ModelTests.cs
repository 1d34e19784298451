/*
 * Tests the JSON models through Newtonsoft.Json and the HRESULT helpers. The connection params are
 * read and then round-tripped. A state-changed event is refused when it lacks its state, and the
 * status of an SWG update message is read. The helpers are checked on classifying SDPv2 codes
 * against general ones.
 */
using Newtonsoft.Json;
using sdpv2.api.constants;
using sdpv2.api.model;
using sdpv2.api.model.events;
using Xunit;

namespace sdpv2.tests
{
    public class ModelTests
    {
        [Fact]
        public void ConnectionParams_ReadAndRoundTrip()
        {
            var connectionParams = SdpV2ConnectionParams.FromJson(
                "{\"connectionData\":{\"address\":\"https://localhost:8443\",\"tenantId\":\"tenant-1\"}," +
                "\"agentData\":{\"platform\":\"linux\",\"agentModules\":{\"firefly\":{\"version\":\"1.0\"}}}}");

            Assert.Equal("https://localhost:8443", connectionParams.GetAddress());
            Assert.Equal("tenant-1", connectionParams.GetTenantId());

            // ToJson followed by FromJson must keep the tenant id and the nested module version,
            // so the written property names match what FromJson reads.
            var roundTrip = SdpV2ConnectionParams.FromJson(connectionParams.ToJson());
            Assert.Equal("tenant-1", roundTrip.GetTenantId());
            Assert.Equal("1.0", roundTrip.AgentData.AgentModules.Firefly.Version);
        }

        [Fact]
        public void StateChangedEvent_WithoutState_IsRefused()
        {
            // "{}" has no state, and deserializing it throws, so state is a required member.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<StateChangedEvent>("{}"));
        }

        [Fact]
        public void SwgUpdateMessage_ReadsStatus()
        {
            // A null swg_profile is accepted while swg_status is still read.
            var message = JsonConvert.DeserializeObject<SdpV2_SwgOnUpdateMessage>(
                "{\"userId\":\"u\",\"tenantId\":\"t\",\"message\":{\"swg_status\":{\"enabled\":true},\"swg_profile\":null}}");

            Assert.True(message!.Message.Status!.Enabled);
        }

        [Fact]
        public void HRESULT_ClassifiesSDPv2Codes()
        {
            Assert.True(HRESULT.IsSDPv2HRESULT(HRESULT.SDPV2_E_FAIL));
            Assert.True(HRESULT.SDPV2_HR_FAILURE(HRESULT.SDPV2_E_NO_DATA));
            Assert.True(HRESULT.SDPV2_HR_SUCCESS(HRESULT.SDPV2_S_PENDING));
            Assert.False(HRESULT.SDPV2_HR_SUCCESS(HRESULT.SDPV2_E_FAIL));

            // S_OK and the general Windows E_FAIL code 0x80004005 both fall outside the SDPv2
            // range.
            Assert.False(HRESULT.IsSDPv2HRESULT(HRESULT.SDPV2_S_OK));
            Assert.False(HRESULT.IsSDPv2HRESULT(unchecked((int)0x80004005)));
        }
    }
}
