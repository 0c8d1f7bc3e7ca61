/*
 * Carries two settable integers, Num1 and Num2, each zero until assigned.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class NotifyContract
	{
		private int num1;

		private int num2;

		public int Num1
		{
			get
			{
				return num1;
			}
			set
			{
				num1 = value;
			}
		}

		public int Num2
		{
			get
			{
				return num2;
			}
			set
			{
				num2 = value;
			}
		}
	}
}
