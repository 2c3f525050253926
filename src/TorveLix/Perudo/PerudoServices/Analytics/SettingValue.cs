/*
 * Analytics on-off value; Inactive is zero, Active is one.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum SettingValue
    {
        Inactive,
        Active
    }
}
