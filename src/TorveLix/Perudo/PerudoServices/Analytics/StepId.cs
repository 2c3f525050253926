/*
 * Analytics tutorial steps, declared from tuto_start through each mechanic to tuto_end.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum StepId
    {
        tuto_start,
        bid_mechanics,
        paco_mechanics,
        dudo_mechanics,
        calza_mechanics,
        palafico_mechanics,
        tuto_end
    }
}
