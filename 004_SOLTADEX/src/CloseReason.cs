/// <summary>
/// Why a reliable-UDP session was closed.
/// </summary>
public enum CloseReason
{
	Closed,
	UserClose,
	PeerClosed,
	Replaced,
	Timeout,
	ResendTimeout,
	SendError,
	MemberError,
	Blocked,
	kcp_timeout_notify
}
