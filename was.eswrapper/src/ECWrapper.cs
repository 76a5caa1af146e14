/*
 * Runs purchases and serial-number checks through an external control, using a new control object
 * per call and turning its integer result into a bool.
 */
using ESELLERATECONTROL350Lib;


namespace was.eswrapper
{
    public class ECWrapper
    {
        public bool Purchase(string publisherID, string eSellerID, string previewKey, string errorURL) 
        {
            eSellerClass eseller = new eSellerClass();
            int ret = eseller.Purchase(publisherID, eSellerID, previewKey, errorURL, null, null, 0, null, null, null, null, null);
            // Only 0 counts as success.
            return ret == 0 ? true : false;
        }

        public bool ValidateSerialNumber(string SN, string namedData, string publisherKey)
        {
            eSellerClass eseller = new eSellerClass();
            int ret = eseller.ValidateSerialNumber(SN, namedData, "", publisherKey);
            // Only -1 means invalid; any other result returns true.
            return ret == -1 ? false : true;
        }

    }

}
