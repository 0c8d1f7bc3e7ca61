namespace Abstractions
{
	/// <summary>
	/// An application handler of customised information that says which information types it takes.
	/// </summary>
	internal interface IRequestHandler
	{
		bool CanHandle(int informationType);
	}
}
