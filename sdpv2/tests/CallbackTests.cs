/*
 * Tests the managed side of the native callbacks: SDPv2EventCallbackWrapper reads an event's id
 * and data and raises OnEvent, and SdpV2Consumer answers getName and forwards logMessage.
 * FakeEvent follows the two-call buffer protocol. Called with a null buffer, it reports the needed
 * size and throws BUFFER_TOO_SMALL; called again, it copies the text as UTF-16. Failures surface
 * as COMException, and the tests compare their HResult with the SDPv2 codes.
 */
using System.Runtime.InteropServices;
using System.Text;
using sdpv2.api;
using sdpv2.api.constants;
using sdpv2.api.interfaces;
using Xunit;

namespace sdpv2.tests
{
    public class CallbackTests
    {
        private static readonly Guid EventId = api.model.event_ids.EVENT_ID_SDPV2_STATE_CHANGED;

        /// <summary>
        /// Event as the native library hands it in: the data comes through the two-call buffer protocol.
        /// </summary>
        private class FakeEvent(string? data) : ISdpV2Event
        {
            /// <summary>
            /// Every fake event reports the state-changed id, so the tests only vary the data.
            /// </summary>
            public void getEventId(ref Guid eventId) => eventId = EventId;

            public void getEventData(IntPtr buffer, ref ulong bufferSize)
            {
                // Null data gives NO_DATA, which the wrapper must turn into an empty string rather
                // than a failure.
                if (data == null)
                    throw new COMException("No data", HRESULT.SDPV2_E_NO_DATA);
                if (buffer == IntPtr.Zero)
                {
                    // The size is a count of characters, not bytes: for "{}" it is 2, while the
                    // second call writes 4 bytes.
                    bufferSize = (ulong)data.Length;
                    throw new COMException("Buffer too small", HRESULT.SDPV2_E_BUFFER_TOO_SMALL);
                }
                var bytes = Encoding.Unicode.GetBytes(data);
                Marshal.Copy(bytes, 0, buffer, bytes.Length);
            }
        }

        /// <summary>
        /// Keeps the arguments of the last OnEvent raised; stays null if the wrapper never raises
        /// it.
        /// </summary>
        private static (Guid, string)? Receive(ISdpV2Event eventObject)
        {
            (Guid, string)? received = null;
            var wrapper = new SDPv2EventCallbackWrapper();
            wrapper.OnEvent += (eventId, eventData) => received = (eventId, eventData);
            wrapper.eventReceived(eventObject);
            return received;
        }

        [Fact]
        public void EventReceived_ReadsIdAndDataAndRaisesOnEvent()
        {
            const string json = "{\"state\":{\"current_state\":2}}";

            Assert.Equal((EventId, json), Receive(new FakeEvent(json)));
        }

        [Fact]
        public void EventReceived_WithNoData_RaisesOnEventWithEmptyData()
        {
            Assert.Equal((EventId, string.Empty), Receive(new FakeEvent(null)));
        }

        /// <summary>
        /// A null event must give INVALID_PARAMETER, and an event with no OnEvent subscriber must
        /// give E_FAIL.
        /// </summary>
        [Fact]
        public void EventReceived_WithNullEventOrNoSubscriber_ThrowsCOMException()
        {
            var nullEvent = Assert.Throws<COMException>(() => Receive(null!));
            Assert.Equal(HRESULT.SDPV2_E_INVALID_PARAMETER, nullEvent.HResult);

            var noSubscriber = Assert.Throws<COMException>(() => new SDPv2EventCallbackWrapper().eventReceived(new FakeEvent("{}")));
            Assert.Equal(HRESULT.SDPV2_E_FAIL, noSubscriber.HResult);
        }

        [Fact]
        public void GetName_AnswersTheNeededSizeThenWritesTheName()
        {
            ISdpV2Consumer consumer = new SdpV2Consumer("agent");
            ulong size = 0;

            var tooSmall = Assert.Throws<COMException>(() => consumer.getName(IntPtr.Zero, ref size));
            Assert.Equal(HRESULT.SDPV2_E_BUFFER_TOO_SMALL, tooSmall.HResult);
            // "agent" has 5 characters, so the size answered is 5, counted in characters.
            Assert.Equal(5UL, size);

            // UTF-16 takes two bytes per character, so 5 characters need a 10-byte buffer.
            IntPtr buffer = Marshal.AllocHGlobal((int)size * 2);
            try
            {
                consumer.getName(buffer, ref size);
                // Reading exactly size characters means no terminating null is needed in the
                // buffer.
                Assert.Equal("agent", Marshal.PtrToStringUni(buffer, (int)size));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void LogMessage_ReachesOnDebugLogMessage_AndFailsWithNoSubscriber()
        {
            var consumer = new SdpV2Consumer("agent");
            ISdpV2DebugLogCallback callback = consumer;

            // With no OnDebugLogMessage subscriber the message is not delivered and the call fails
            // with E_FAIL.
            var noSubscriber = Assert.Throws<COMException>(() => callback.logMessage(DebugLogSeverity.Info, "lost"));
            Assert.Equal(HRESULT.SDPV2_E_FAIL, noSubscriber.HResult);

            (DebugLogSeverity, string)? logged = null;
            consumer.OnDebugLogMessage += (severity, message) => logged = (severity, message);
            callback.logMessage(DebugLogSeverity.Warning, "library message");
            Assert.Equal((DebugLogSeverity.Warning, "library message"), logged);
        }
    }
}
