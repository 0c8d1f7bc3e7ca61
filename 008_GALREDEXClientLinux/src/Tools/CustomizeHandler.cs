/*
 * Claims information types 50 to 100. HandleInformation reports any exception it catches in a
 * message box, with the stack trace after the message, and HandleQuery always returns null.
 */
using System;

namespace GALREDEX.ClientLinux.Tools
{
    public class CustomizeHandler
    {
        public bool CanHandle(int informationType)
        {
            // Both bounds are inclusive, so 50 and 100 are accepted while 49 and 101 are not.
            return informationType >= 50 && informationType <= 100;
        }

        public void HandleInformation(string sourceUserID, SOLTADEX.Communication.Basic.ClientType clientType, int informationType, byte[] info)
        {
            try
            {
           
            }
            catch (Exception ex)
            {
                CPF.Controls.MessageBox.Show(ex.Message + " - " + ex.StackTrace);
            }

        }

        public byte[] HandleQuery(string sourceUserID, SOLTADEX.Communication.Basic.ClientType clientType, int informationType, byte[] info)
        {
            return null;
        }
    }
}
