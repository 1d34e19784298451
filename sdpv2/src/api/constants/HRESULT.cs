using System;
using System.Runtime.InteropServices;

namespace sdpv2.api.constants
{
    /// <summary>
    /// Provides methods and constants for handling SDPv2 COM HRESULT values.
    /// </summary>
    public static class HRESULT
    {
        /// <summary>
        /// All values in this class are properties recomputed on each access, not const. They
        /// cannot be used as switch case labels.
        /// </summary>
        private static int MAKE_HRESULT([In] int severity, [In] int facility, [In] int code)
        {
            // Severity goes to bit 31 and facility to bits 16 and up. Code is OR'd in unmasked, so
            // a code above 0xFFFF spills into the facility bits. Example: MAKE_HRESULT(1, 7, 5) =
            // 0x80070005, which is negative as an int.
            return ((severity << 31) | (facility << 16) | code);
        }

        private static int SEVERITY_SUCCESS => 0;
        private static int SEVERITY_FAILURE => 1;

        private static int HRESULT_SEVERITY([In] int value)
        {
            // >> on a negative int is an arithmetic shift, so the & 1 mask is needed to get 0 or
            // 1.
            return (value >> 31) & 0x1;
        }

        
        private static int HRESULT_FACILITY([In] int value)
        {
            // Only 13 facility bits (16 to 28) are kept. Bits 29 and 30 are ignored.
            return (value >> 16) & 0x1fff;
        }


        private static bool HRESULT_SUCCESS([In] int value)
        {
            return HRESULT_SEVERITY(value) == SEVERITY_SUCCESS;
        }


        private static bool HRESULT_FAILURE([In] int value)
        {
            return HRESULT_SEVERITY(value) == SEVERITY_FAILURE;
        }


        /// <summary>
        /// In MAKE_HRESULT this is shifted left by 16, so only its low 16 bits survive as 0x5032 in
        /// the top half. Examples: SDPV2_S_HRESULT(1) = 0x50320001 and SDPV2_E_HRESULT(1) =
        /// 0xD0320001.
        /// </summary>
        public static int SDPV2_FACILITY => (0x53445032);


        /// <summary>
        /// Determines if the given value is an SDPv2 HRESULT.
        /// </summary>
        /// <param name="value">The HRESULT value to check.</param>
        /// <returns>True if the value is an SDPv2 HRESULT, false otherwise.</returns>
        public static bool IsSDPv2HRESULT([In] int value)
        {
            // Both sides go through the same 13-bit mask, so any value whose bits 16 to 28 equal
            // 0x1032 counts as SDPv2, whatever its severity.
            return HRESULT_FACILITY(value) == HRESULT_FACILITY(SDPV2_FACILITY << 16);
        }


        public static int SDPV2_HRESULT([In] int code, [In] int severity)
        {
            return MAKE_HRESULT(severity, SDPV2_FACILITY, code);
        }


        public static int SDPV2_S_HRESULT([In] int code)
        {
            return SDPV2_HRESULT(code, SEVERITY_SUCCESS);
        }


        public static int SDPV2_E_HRESULT([In] int code)
        {
            return SDPV2_HRESULT(code, SEVERITY_FAILURE);
        }


        /// <summary>
        /// SDPV2_S_OK is zero, so its facility is 0 and it yields false here. The API compares
        /// status with == SDPV2_S_OK instead.
        /// </summary>
        public static bool SDPV2_HR_SUCCESS([In] int value)
        {
            return IsSDPv2HRESULT(value) &&
                    HRESULT_SUCCESS(value);
        }


        public static bool SDPV2_HR_FAILURE([In] int value)
        {
            return IsSDPv2HRESULT(value) &&
                    HRESULT_FAILURE(value);
        }


        //
        // Successes
        // 

        public static int SDPV2_S_OK => 0;                                  // Operation was successful (not a SDPv2 HRESULT)
        public static int SDPV2_S_CANCELLED => SDPV2_S_HRESULT(1);          // Operation was cancelled
        public static int SDPV2_S_PENDING => SDPV2_S_HRESULT(2);            // Operation is pending


        //
        // Errors
        // 

        public static int SDPV2_E_FAIL => SDPV2_E_HRESULT(1);                // Unspecified COM failure

        public static int SDPV2_E_INVALID_PARAMETER => SDPV2_E_HRESULT(2);  // Input parameter submitted as NULL
        public static int SDPV2_E_INVALID_PARAMETER_MIX => SDPV2_E_HRESULT(3); // Invalid mix of input parameters

        public static int SDPV2_E_ALREADY_INITIALIZED => SDPV2_E_HRESULT(4); // SDPv2 library is already initialized
        public static int SDPV2_E_NOT_INITIALIZED => SDPV2_E_HRESULT(5);    // Operation cannot be performed because SDPv2 library is not initialized

        public static int SDPV2_E_NOT_IMPLEMENTED => SDPV2_E_HRESULT(6);    // Requested function is not implemented
        public static int SDPV2_E_BAD_STATE => SDPV2_E_HRESULT(7);          // Object is in the bad state
        public static int SDPV2_E_STOP_FAILED => SDPV2_E_HRESULT(8);        // Failed to stop pending task

        /// <summary>
        /// These codes carry no comment, and the numbering skips 9.
        /// </summary>
        public static int SDPV2_E_MEMORY_BLOCK_TOO_SMALL => SDPV2_E_HRESULT(10);
        public static int SDPV2_E_NOT_FOUND => SDPV2_E_HRESULT(11);
        public static int SDPV2_E_NO_MORE_ENTRIES => SDPV2_E_HRESULT(12);

        public static int SDPV2_E_NOT_SUPPORTED => SDPV2_E_HRESULT(13);
        public static int SDPV2_E_BUFFER_TOO_SMALL => SDPV2_E_HRESULT(14);

        public static int SDPV2_E_BAD_DATA => SDPV2_E_HRESULT(15);
        public static int SDPV2_E_PARSING_FAILED => SDPV2_E_HRESULT(16);

        public static int SDPV2_E_FS_IO_ERROR => SDPV2_E_HRESULT(17);

        public static int SDPV2_E_SIZE_MISMATCH => SDPV2_E_HRESULT(18);
        public static int SDPV2_E_NO_DATA => SDPV2_E_HRESULT(19);
    }
}
