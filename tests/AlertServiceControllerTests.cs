/*
 * Tests that AlertServiceController's RestartAsync and StopAsync end with the service in the
 * expected state, starting from both Stopped and Running. ServiceIn first brings the service to a
 * known state through the controller itself, and Complete runs the asynchronous call and waits for
 * its completed event, so each assertion reads the state only after the work is reported done.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using AlertClientLib;
using Xunit;

public class AlertServiceControllerTests
{
    /// <summary>
    /// Calls Start or Stop only when the state differs, so a service is never asked to enter the
    /// state it is already in, then refreshes because Status changes only when refreshed.
    /// </summary>
    private static AlertServiceController ServiceIn(ServiceControllerStatus status)
    {
        AlertServiceController controller = new AlertServiceController();
        if (controller.Status != status)
        {
            if (status == ServiceControllerStatus.Running)
                controller.Start();
            else
                controller.Stop();
            controller.Refresh();
        }
        return controller;
    }

    /// <summary>
    /// Runs RestartAsync or StopAsync and gives the error that its completed event reports.
    /// </summary>
    private static Exception Complete(AlertServiceController controller, Action runAsync)
    {
        Exception error = null;
        ManualResetEventSlim done = new ManualResetEventSlim();
        // Both events are hooked because one helper serves RestartAsync and StopAsync; whichever
        // event fires sets the error and releases the wait.
        controller.RestartCompleteEvent += (sender, e) => { error = e.Error; done.Set(); };
        controller.StopCompleteEvent += (sender, e) => { error = e.Error; done.Set(); };
        runAsync();
        // The 30-second bound turns a completed event that never comes into a failed assertion
        // instead of a hung test.
        Assert.True(done.Wait(30000));
        return error;
    }

    [Fact]
    public void RestartAsyncLeavesTheServiceRunning()
    {
        AlertServiceController stopped = ServiceIn(ServiceControllerStatus.Stopped);
        // A restart from Stopped must still report no error and leave the service Running.
        Assert.Null(Complete(stopped, stopped.RestartAsync));
        Assert.Equal(ServiceControllerStatus.Running, stopped.Status);

        AlertServiceController running = ServiceIn(ServiceControllerStatus.Running);
        Assert.Null(Complete(running, running.RestartAsync));
        Assert.Equal(ServiceControllerStatus.Running, running.Status);
    }

    [Fact]
    public void StopAsyncLeavesTheServiceStopped()
    {
        AlertServiceController running = ServiceIn(ServiceControllerStatus.Running);
        Assert.Null(Complete(running, running.StopAsync));
        Assert.Equal(ServiceControllerStatus.Stopped, running.Status);

        // Stopping a service that is already stopped must succeed without an error.
        AlertServiceController stopped = ServiceIn(ServiceControllerStatus.Stopped);
        Assert.Null(Complete(stopped, stopped.StopAsync));
        Assert.Equal(ServiceControllerStatus.Stopped, stopped.Status);
    }
}
