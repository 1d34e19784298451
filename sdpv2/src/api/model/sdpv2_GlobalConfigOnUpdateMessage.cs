/*
 * Binds the shared message envelope to content of any object type.
 */
namespace sdpv2.api.model;

public class SdpV2_GlobalConfigOnUpdateMessage : SdpV2Message<System.Object>
{
}
