/*
 * Collapses bursts of calls into one delayed run of the action. Each Debounce call discards any
 * pending timer and starts a new one, so only the last call's action and param run.
 */
using System.Windows.Threading;

namespace Cyredor.Compute.DesktopUtils;

/// <summary>
/// Use on UI controls to debounce events.
/// </summary>
public class DebounceDispatcher
{
    private DispatcherTimer? timer;
    private DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

    public void Debounce(int interval, Action<object> action, object? param = null,
        DispatcherPriority priority = DispatcherPriority.ApplicationIdle,
        Dispatcher? disp = null)
    {
        if (timer != null)
        {
            timer.Stop();
            timer = null;
        }

        if (disp == null)
        {
            disp = Dispatcher.CurrentDispatcher;
        }

        timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval),
            priority,
            (s, e) =>
            {
                // The tick stops and clears the timer before invoking, so each timer fires the
                // action at most once.
                if (timer == null)
                {
                    return;
                }

                timer?.Stop();
                timer = null;

                action.Invoke(param);
            }, disp);
        timer.Start();
    }
}
