namespace SOLTADEX.Passive
{
    /// <summary>
    /// Hook that approves or refuses a guest's access to a given device type.
    /// </summary>
    public interface IAccessController
    {
        bool AllowAccess(string guestID, MultimediaDeviceType type);
    }
}
