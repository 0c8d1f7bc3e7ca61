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

        private  int YkG4MGoBTd4;

		public  int InformationType
		{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {return YkG4MGoBTd4;}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set {YkG4MGoBTd4 = value;}
		}
		private  byte[] vfZ4MuWA2nd;

		public  byte[] Content
		{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {return vfZ4MuWA2nd;}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set {vfZ4MuWA2nd = value;}
		}
    }
}
