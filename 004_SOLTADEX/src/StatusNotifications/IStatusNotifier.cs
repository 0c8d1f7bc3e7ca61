namespace StatusNotifications
{

    /// <summary>
    /// Sink for status codes, errors and warnings.
    /// </summary>
    internal interface IStatusNotifier
    {

        void NotifyStatus(int statusCode, string text);

        void NotifyError(string error);

        void NotifyWarning(string warning);
    }
}
