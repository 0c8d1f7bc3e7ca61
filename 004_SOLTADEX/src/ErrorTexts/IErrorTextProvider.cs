namespace ErrorTexts
{

    /// <summary>
    /// Maps an int error code to display text.
    /// </summary>
    internal interface IErrorTextProvider
    {

        string GetErrorText(int errorCode);
    }
}
