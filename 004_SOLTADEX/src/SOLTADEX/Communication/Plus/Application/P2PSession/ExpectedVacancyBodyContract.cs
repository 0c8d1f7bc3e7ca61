/*
 * Carries a raw byte buffer as a message body; the constructor stores the array reference itself,
 * not a copy.
 */
namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    public class ExpectedVacancyBodyContract
    {
        public ExpectedVacancyBodyContract()
        {
        }

        public ExpectedVacancyBodyContract(byte[] buff)
        {
            this.Buff = buff;
        }

        public byte[] Buff { get; set; }
    }
}
