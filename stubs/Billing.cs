// Billing stand-ins: the billing service's COM control (ECWrapper) and the purchase and
// registration module (KRMRegistration). They are not rebuilt and answer unpaid: no purchase,
// no valid serial number, no registration. Only a test's own call may change an answer.
namespace ESELLERATECONTROL350Lib
{
    public class eSellerClass
    {
        // Non-zero: the purchase did not go through.
        public static int PurchaseResult = 1;
        // -1: the serial number is not valid.
        public static int ValidateResult = -1;

        public int Purchase(string publisherID, string eSellerID, string previewKey, string errorURL,
            string affiliateID, string couponID, int flags, string extraData1, string extraData2,
            string extraData3, string extraData4, string extraData5)
        {
            return PurchaseResult;
        }

        public int ValidateSerialNumber(string serialNumber, string namedData, string computerID, string publisherKey)
        {
            return ValidateResult;
        }
    }
}

namespace krmwrapper
{
    public class CKRMWrapper
    {
        public bool LoadLibraries()
        {
            return true;
        }

        public bool InitialiseLibraries(ref bool upversion)
        {
            return true;
        }

        // Leaves the caller's answers as they are: not registered, not a test transaction.
        public void GoRegistration(ref bool registered, ref string regCode, ref string email, ref string error, ref ushort test)
        {
            registered = false;
            test = 0;
        }

        public void CloseKRM()
        {
        }
    }
}
