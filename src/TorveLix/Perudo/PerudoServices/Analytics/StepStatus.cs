/*
 * Analytics outcome of a step: completed, failed, or quit.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum StepStatus
    {
        completed,
        failed,
        quit
    }
}
