/*
 * Passes local push scheduling and permission requests straight on to PushService.
 */
using System;
using Services;

public class PushNotifications
{
    public void ScheduleLocalPush(DateTime fireTime, string text)
    {
        PushService.ScheduleLocalNotification(fireTime, text);
    }

    public void AskForAccess()
    {
        PushService.RequestAccess();
    }
}
