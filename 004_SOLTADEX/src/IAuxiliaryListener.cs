using System;

/// <summary>
/// The second listener ChatClient opens on the port after its own when SetLoggedIn(true) was given
/// before Initialize; Close disposes it.
/// </summary>
internal interface IAuxiliaryListener : IDisposable
{
}
