using ErrorTexts;

namespace Formatting
{
    internal class NumberFormatter : IErrorTextProvider
    {
        /// <summary>
        /// Uses the bare number as the message's text.
        /// </summary>
        public string GetErrorText(int messageID)
        {
            return messageID.ToString();
        }
    }
}
