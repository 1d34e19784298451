/*
 * Binds the shared message envelope to the SWG update content type.
 */
namespace sdpv2.api.model;

public class SdpV2_SwgOnUpdateMessage : SdpV2Message<SwgOnUpdateMessageContent>
{
}
