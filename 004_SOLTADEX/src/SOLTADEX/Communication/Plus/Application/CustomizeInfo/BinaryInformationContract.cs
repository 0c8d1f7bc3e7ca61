/*
 * Pairs a numeric information type with a raw byte payload as a plain data holder. The
 * parameterless constructor leaves the type at 0 and the content null. The one-argument
 * constructor sets only the content, so the type stays 0.
 */
namespace SOLTADEX.Communication.Plus.Application.CustomizeInfo
{
    public class BinaryInformationContract
    {
        public BinaryInformationContract()
        {
        }

        public BinaryInformationContract(byte[] content)
        {
            this.Content = content;
        }

        public BinaryInformationContract(int informationType, byte[] content)
        {
            this.InformationType = informationType;
            this.Content = content;
        }

        private  int informationType;

		public  int InformationType
		{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {return informationType;}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set {informationType = value;}
		}
		/// <summary>
		/// The setter stores the array reference itself, so changes the caller makes to the array
		/// afterwards are visible through Content.
		/// </summary>
		private  byte[] content;

		public  byte[] Content
		{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {return content;}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set {content = value;}
		}
    }
}
