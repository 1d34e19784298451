/*
 * Tests LibraryHelper loading a shared library, binding a function by name to a delegate, and
 * throwing a distinct exception type for each failure. Also tests that SdpV2API.Initialize returns
 * false, rather than throwing, when the library cannot be used, and that operations before
 * Initialize return false. "libc.so.6" ties these tests to Linux.
 */
using sdpv2.api;
using sdpv2.utils;
using Xunit;

namespace sdpv2.tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Matches the C signature of abs, taking and returning an int.
        /// </summary>
        private delegate int Abs(int value);

        /// <summary>A real library without the SDPv2 functions: the kernel32 stand-in built beside the tests.</summary>
        private static readonly string StandInPath = Path.Combine(AppContext.BaseDirectory, "libkernel32.dll.so");

        [Fact]
        public void LoadFunction_CallsAFunctionOfTheLoadedLibrary()
        {
            using var helper = new LibraryHelper("libc.so.6", libraryVerificationCallback: null, logger: null);

            // The bound delegate calls the native abs, so -5 yields 5.
            Assert.Equal(5, helper.LoadFunction<Abs>("abs")(-5));
        }

        [Fact]
        public void LibraryHelper_ThrowsItsOwnExceptionForEachFailure()
        {
            using var helper = new LibraryHelper("libc.so.6", libraryVerificationCallback: null, logger: null);
            Assert.Throws<LibraryFunctionNotFoundException>(() => helper.LoadFunction<Abs>("no_such_function"));

            Assert.Throws<LibraryLoadFailedException>(() => new LibraryHelper("/no/such/library.so", libraryVerificationCallback: null, logger: null));

            // A verification callback returning false refuses a library that would otherwise load;
            // the exception keeps the file name as it was given.
            var refused = Assert.Throws<LibraryVerificationFailedException>(() => new LibraryHelper("libc.so.6", _ => false, logger: null));
            Assert.Equal("libc.so.6", refused.LibraryFileName);
        }

        [Fact]
        public async Task Initialize_ReturnsFalseWhenTheLibraryCannotBeLoaded()
        {
            // The three cases are a name given without a directory, a library refused by the
            // verification callback, and the library from StandInPath, which lacks the SDPv2
            // functions.
            Assert.False(await new SdpV2API("agent", "libkernel32.dll.so", null, null).Initialize());
            Assert.False(await new SdpV2API("agent", StandInPath, _ => false, null).Initialize());
            Assert.False(await new SdpV2API("agent", StandInPath, null, null).Initialize());
        }

        [Fact]
        public async Task Operations_BeforeInitialize_ReturnFalse()
        {
            // Initialize is never called, so each operation must return false instead of throwing.
            var api = new SdpV2API("agent", StandInPath, null, null);

            Assert.False(await api.Connect("{}", null));
            Assert.False(await api.Reconnect("{}"));
            Assert.False(await api.Disconnect(null));
            Assert.False(await api.UnInitialize());
        }
    }
}
