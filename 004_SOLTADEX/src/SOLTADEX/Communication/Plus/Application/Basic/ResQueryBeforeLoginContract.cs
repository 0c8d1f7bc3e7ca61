/*
 * Carries one response string for a query made before login.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
    public class ResQueryBeforeLoginContract
    {
        public string Response { get; set; }

    }
}
