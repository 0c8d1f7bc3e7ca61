namespace App.DynamicGroups
{
    /// <summary>
    /// The dynamic-group part of the client engine, as the engine hands it out (GetGroupManager);
    /// DynamicGroupClient is it.
    /// </summary>
    internal interface DynamicGroupServiceBase
    {
    }
}
