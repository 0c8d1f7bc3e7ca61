// Stand-in: the licence state the trial gates read. No licence is read here, so the licence carries an
// expiry that has already passed; the licensee is what GlobalUtil.SetAuthorizedUser stored.
using System;

namespace YZPU5OfG9pdEQ2ZNomm
{
	internal class fc4ZThfjl86ayP0plG2
	{
		private static readonly fc4ZThfjl86ayP0plG2 instance = new fc4ZThfjl86ayP0plG2();

		internal static fc4ZThfjl86ayP0plG2 UB44xr4XhOo()
		{
			return instance;
		}

		// the licensee
		internal string Lbx4xDY9hKe
		{
			get { return Licensing2.LicenseChecker.GetInstance().AuthorizedUser; }
		}

		// whether the licence expires
		internal bool Vjy4xzMAfvk = true;

		// when the licence expires
		internal DateTime gFf4Tb2Z9tn = DateTime.MinValue;

		// how many connections the licence allows a server: none without a licence
		internal int kTq4x9C7wuC = 0;
	}
}
