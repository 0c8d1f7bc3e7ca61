/// <summary>
/// The kind of a call the relay and statistics register (BeginCall).
/// </summary>
public enum CallKind
{
	Information,
	Query,
	Callback,
	Management,
	DataServer,
	DataClient,
	Message,
	Verification,
	OnlineUsers,
	UserSearch,
	Receive,
	Inbound
}
