namespace SOLTADEX.Cpf.Modules.ReaderService.SubModules
{
    /// <summary>
    /// Names of the page navigator's button images; the navigator takes each name with nameof.
    /// </summary>
    internal enum DesktopReaderMR
    {
        first_page,
        navigate_before_black_24dp,
        navigate_next_black_24dp,
        last_page
    }
}
