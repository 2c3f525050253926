/*
 * When the app resumes from a pause, this service starts a fresh analytics session. DoInit hooks
 * the handler to the agent's pause callback. On resume it sets a new session id, restarts both
 * screen chronometers and sends an app-boot event marked as a resume.
 */
using TorveLix.Perudo;
using quarefen.VSS;
using quarefen.services.analytics;
using UnityEngine;

public class ApplicationBackGroundService : quarefen.VSS.Service
{

    public ApplicationBackGroundService()  : base() { }

    protected override void DoInit()
    {
        this.agent.onApplicationPause += ApplicationPaused;
    }


    private void ApplicationPaused(bool isPaused)
    {
        // Pausing, which passes true, does nothing here.
        if (!isPaused)
        {
            var analytics = Services.Instance.GetService<AnalyticsService>();
            // The id is reset before it is read, so the user property gets the new value.
            PerudoConstants.ResetSessionId();
            analytics.SetUserProperty(TorveLix.Perudo.PerudoServices.Analytics.AnalyticsHeader.SESSION_ID, PerudoConstants.SESSION_ID);

            Services.Instance.GetService<ScreenService>().totalGameplayChrono.Reset();
            Services.Instance.GetService<ScreenService>().totalChrono.Reset();

            analytics.SendEvent(new TorveLix.Perudo.PerudoServices.Analytics.AppBoot()
            {
                launchMethod = TorveLix.Perudo.PerudoServices.Analytics.AppBootLaunchMethod.resume
            });
        }
    }
    
}
