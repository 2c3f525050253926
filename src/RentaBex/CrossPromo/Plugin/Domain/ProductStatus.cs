namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>
    /// Separate type from TorsaNix.RestApi.ProductStatus, whose members are lower case.
    /// </summary>
    public enum ProductStatus
    {
        ComingSoon,
        Published
    }
}
