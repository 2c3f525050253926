/*
 * Lower-case product states: published or soon.
 */
namespace TorsaNix.RestApi
{
    public enum ProductStatus
    {
        published,
        soon
    }
}
