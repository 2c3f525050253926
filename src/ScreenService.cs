/*
 * Tracks the current analytics screen, sends a screen display event on each change, and keeps
 * chronometers for the screen, table, game and total gameplay time. DoInit must run before
 * SetScreen because it looks up the analytics service and creates the chronometers. SetScreen
 * adjusts gameplay timers from the old and new screens, sends the event while CurrentScreen still
 * names the old screen, then stores the new one and restarts the screen timer.
 */
using TorveLix.Perudo.PerudoServices.Analytics;
using quarefen.services.analytics;
using quarefen.tools;
using quarefen.VSS;

public class ScreenService : quarefen.VSS.Service
{
    /// <summary>
    /// Incremented before each event is built, so the first screen event reports a count of 1.
    /// </summary>
    public int                      screensCount;

    private AnalyticsService        analyticsService;
    public Chronometer              totalChrono;
    public Chronometer              currentGameChrono;
    public Chronometer              currentTableChrono;
    public Chronometer              currentScreenChrono;
    public Chronometer              totalGameplayChrono;

    /// <summary>
    /// Until the first SetScreen this holds the enum's zero value, pause, which the first event
    /// reports as the previous screen.
    /// </summary>
    public Screens                   CurrentScreen { get; private set; }

    protected override void DoInit()
    {
        analyticsService = quarefen.VSS.Services.Instance.GetService<AnalyticsService>();

        totalChrono = new Chronometer();
        currentGameChrono = new Chronometer();
        currentScreenChrono = new Chronometer();
        totalGameplayChrono = new Chronometer();
        currentTableChrono = new Chronometer();
    }

    public void             SetScreen(Screens screen, Context context, ScreenPreviousNavAction navAction)
    {
        HandleGameplayChronometers(screen, CurrentScreen);
        // SendScreenEvent reads CurrentScreen as the previous screen and currentScreenChrono.Time
        // as the time spent there, so it must run before both are updated.
        SendScreenEvent(screen, context, navAction); // attention à l'ordre de cette fonction par rapport a SetScreen
        CurrentScreen = screen;
        currentScreenChrono.Reset();
        currentScreenChrono.Start();
    }

    void            HandleGameplayChronometers(Screens newScreen, Screens previousScreen)
    {
        if (newScreen == Screens.lobby_game_room)
        {
            currentTableChrono.Reset();
            currentTableChrono.Start();
        }
        else if (newScreen == Screens.ingame)
        {
            // Coming back from pause keeps counting the same game; entering ingame from any other
            // screen restarts the game timer at zero.
            if (previousScreen != Screens.pause)
                currentGameChrono.Reset();
            currentGameChrono.Start();
            totalGameplayChrono.Start();
        }
        else if (newScreen == Screens.pause)
        {
            currentGameChrono.Pause();
            totalGameplayChrono.Pause();
        }
        else
        {
            // Any other screen pauses all three gameplay-related timers.
            totalGameplayChrono.Pause();
            currentGameChrono.Pause();
            currentTableChrono.Pause();
        }
    }

    void            SendScreenEvent(Screens screen, Context context, ScreenPreviousNavAction navAction)
    {
        analyticsService.SendEvent(new ScreenDisplay
            {
                screenPrevious = CurrentScreen,
                screenCurrent = screen,
                screenCount = ++screensCount,
                context = context,
                screenPreviousNavAction = navAction,
                timeScreenPreviousSec = currentScreenChrono.Time
            });
    }
}
