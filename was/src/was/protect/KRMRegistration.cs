/*
 * Runs an in-house registration through CKRMWrapper in a fixed order: load the libraries,
 * initialise them, show the registration flow, then close the wrapper. A test transaction returns
 * false without registering anything. A successful registration stores the returned code through
 * Protect and returns true. If loading or initialising fails, a web purchase page is opened
 * through Process.Start instead.
 */
using krmwrapper;

using System.Windows.Forms;

namespace was.protect
{
	public class KRMRegistration
	{
		
		#region Public methods
		static public bool RegisterInHouse(bool upversion)
		{
			bool BackOffice = false;
			CKRMWrapper krm = new CKRMWrapper();

			if (krm.LoadLibraries() == false)
			{
				BackOffice = true;
			}
			else
			{
				
				if (krm.InitialiseLibraries( ref upversion) == false)
				{
					BackOffice = true;
				}
				else
				{

					bool bRegistered = false;
					string Email = "", Regcode = "", sError = "";
					ushort nTest = 0;
					krm.GoRegistration(ref bRegistered, ref Regcode, ref Email, ref sError, ref nTest);
					krm.CloseKRM();
					
				
					// nTest is checked before bRegistered, so a test transaction never reaches the
					// licence write below.
					if (nTest==1)
					{
						MessageBox.Show("This was a test transaction.\r\nEvtevo will NOT be registered.", "Test Transaction", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return false;
					}
				
					if (bRegistered)
					{
						Protect p = new Protect();
						p.IV = "IV_HERE_";
						p.Key = "KEY_HERE";
						p.KeyName = "37562-11537-09847-00QV1-78241";
						p.WritePerminantSeed(Regcode);
						MessageBox.Show("Thank you, your product is now fully registered!", "Thank You", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return true;
					}
				}
			}
			if (BackOffice)
				System.Diagnostics.Process.Start("http://www.braromex.example/evtevo/purchase.html");
			return false;
		}
		#endregion
	}
}
