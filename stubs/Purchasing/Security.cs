// Stand-in for Unity IAP's receipt validation (not Unity's code), written from IAPService.ProcessPurchase:
// the validator is built from the two tangle classes' data and the app id, and Validate either returns
// the purchases a receipt holds or throws IAPSecurityException. Here a receipt is valid when it is one
// that the store stand-in (StandInStore) issued; the tangle data and the app id play no part.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    internal class IssuedReceipt : IPurchaseReceipt
    {
        public string productID { get; }
        public string transactionID { get; }
        internal readonly string text;

        internal IssuedReceipt(string productID, string transactionID, string text)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.text = text;
        }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string receipt)
        {
            IssuedReceipt issued = StandInStore.Issued(receipt);
            if (issued == null) throw new IAPSecurityException("The receipt was not issued by the store.");
            return new IPurchaseReceipt[] { issued };
        }
    }
}
