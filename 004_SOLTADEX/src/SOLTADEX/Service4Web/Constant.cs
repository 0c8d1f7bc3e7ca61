namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// The separators of the web plug-in's text messages: "clientID$content" and a message ends with
    /// MSG_SPLITTER (the text-contract session's end token), as a line typed on a telnet ends.
    /// </summary>
    public static class Constant
    {
        public const char CMD_SPLITTER = '$';

        public const char MSG_SPLITTER = '\n';
    }
}
