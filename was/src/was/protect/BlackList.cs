/*
 * Reports whether an e-mail address appears in a fixed list, comparing upper-cased forms so that
 * letter case is ignored.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace was.protect
{
	public class BlackList
	{
		static private string[] RegistrationList = { "blocked.user@customer.example"};

		static public bool IsBlackListed(string email)
		{
			string t;
			for (int i = 0; i < RegistrationList.Length; i++)
			{
				t = RegistrationList[i];
				if (t.ToUpper().Equals(email.ToUpper()))
					return true;
			}
			return false;
		}
	}
}
