// Stand-in for the two classes Unity IAP generates to hold the stores' keys in hidden form (not their
// code), written from IAPService, which hands their Data() to CrossPlatformValidator. They hold no key
// and decode nothing: the stand-in validator checks receipts against the stand-in store instead.

public static class GooglePlayTangle
{
    public static byte[] Data() => new byte[0];
}

public static class AppleTangle
{
    public static byte[] Data() => new byte[0];
}
