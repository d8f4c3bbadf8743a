/*
 * The native functions return these status codes directly as this enum, so each value must equal
 * the library's number; Spf turns them into text with GetErrorString.
 */
namespace JalleRel.IO.Spf
{
	public enum SpfResultCode {
		/// <summary>
		/// Any value other than Ok makes the Spf wrappers throw SpfDllException.
		/// </summary>
		Ok		= 0,
		Undefined	= 1,
		ComPortUnavailable	= 2,
		ComPortNotOnline	= 3,
		SendingNotPossible	= 4,
		InvalidCommand		= 5,
		TooManyDataBytes	= 6,
		/// <summary>
		/// Also raised by Spf.ReadMemory itself when the reply is shorter than requested.
		/// </summary>
		NoAnswer		= 7,
		InvalidParameter	= 8,
		InvalidFrame		= 9,
		ChecksumError		= 10,
		/// <summary>
		/// Also raised in managed code when a byte count differs from the marshaled size of the
		/// target struct.
		/// </summary>
		FormatDataMismatch	= 11,
		RequiredMsgTooLong	= 12,
		StringTooLong		= 13,
		SpfAddressNotAccessible		= 30,
		SpfCommandNotSupported		= 31,
		SpfInvalidRequest		= 32,
		SpfFlashEraseError		= 33,
		SpfFlashProgramError	= 34,
		SpfInvalidLogin		= 35,
		SpfInvalidModeRequested	= 36,
		SpfCannotChangeToMode	= 37,
		SpfMemoryPageNotSupported	= 38,
		SpfMsgCannotBeProcessed		= 39,
		SpfLoginRequired		= 40,
		SpfChecksumError		= 41,
		SpfWrongDirection		= 42,
		SpfBusAddressingError	= 43,
		SpfCommandTooLong		= 44,
		SpfResponseBufferOverflow	= 45,
		SpfServiceIsBusy		= 46,
		SpfServiceNotInitialized	= 47,
		SpfWrongWriteDataSize		= 48,
		SpfAddressIsWriteProtected	= 49,
		OhNo		= 50
	}
}
