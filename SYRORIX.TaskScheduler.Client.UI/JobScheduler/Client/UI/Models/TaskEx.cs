namespace SYRORIX.JobScheduler.Client.UI.Models;

public static class TaskEx
{
    /// <summary>
    /// Polls the condition every frequency ms on the thread pool. With the default timeout of -1,
    /// Task.Delay never completes, so only the condition can end the wait. A condition that throws
    /// ends the wait with its exception.
    /// </summary>
    public async static Task WaitWhile(Func<bool> condition, int frequency = 25, int timeout = -1)
    {
        using var timedOut = new CancellationTokenSource();
        var waitTask = Task.Run(async () =>
        {
            while (condition() && !timedOut.IsCancellationRequested)
                await Task.Delay(frequency);
        });

        // TimeoutException is thrown when the delay finishes before the polling loop, which then
        // stops polling.
        if (waitTask != await Task.WhenAny(
                waitTask,
                Task.Delay(timeout)))
        {
            timedOut.Cancel();
            throw new TimeoutException();
        }
        await waitTask;
    }

    public async static Task WaitUntil(Func<bool> condition, int frequency = 25, int timeout = -1)
    {
        using var timedOut = new CancellationTokenSource();
        var waitTask = Task.Run(async () =>
        {
            while (!condition() && !timedOut.IsCancellationRequested)
                await Task.Delay(frequency);
        });

        if (waitTask != await Task.WhenAny(
                waitTask,
                Task.Delay(timeout)))
        {
            timedOut.Cancel();
            throw new TimeoutException();
        }
        await waitTask;
    }
}
