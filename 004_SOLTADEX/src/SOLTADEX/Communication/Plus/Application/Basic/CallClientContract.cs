/*
 * Data contract holding one settable integer instance ID, zero until assigned.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class CallClientContract
	{
		private int instanceID;

		public int InstanceID
		{
			get
			{
				return instanceID;
			}
			set
			{
				instanceID = value;
			}
		}
	}
}
