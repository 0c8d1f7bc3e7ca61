/// <summary>
/// Why the transport dropped a received message.
/// </summary>
public enum InvalidMessage
{
	None,
	/// <summary>
	/// The header could not be read.
	/// </summary>
	HeaderParseFailed,
	ParseHeaderError = HeaderParseFailed,
	InvalidHeader = HeaderParseFailed,
	InvalidFormat = HeaderParseFailed,
	/// <summary>
	/// The header's version is not the codec's.
	/// </summary>
	TokenMismatch,
	TokenError = TokenMismatch,
	/// <summary>
	/// Header and body are longer than a message may be.
	/// </summary>
	MessageSizeOverflow,
	/// <summary>
	/// Fewer bytes came than the header declares.
	/// </summary>
	LengthError,
	ProtocolIncorrect
}
