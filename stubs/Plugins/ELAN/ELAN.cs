// Stand-in for the ELAN local-notification plug-in (ELANNotification, ELANManager): a device service; the scheduled
// notifications are kept in a list (ELANManager.ScheduledNotifications) and logged; nothing is shown.
using System;
using System.Collections.Generic;

public class ELANNotification
{
	public int ID;
	public string title = string.Empty;
	public string message = string.Empty;
	public bool useVibration;
	/// <summary>Seconds from sending until the notification fires (0: at once).</summary>
	public long delay;

	public void setFireDate(DateTime date)
	{
		delay = Math.Max(0L, (long)(date - DateTime.Now).TotalSeconds);
	}
}

public static class ELANManager
{
	public static readonly List<ELANNotification> ScheduledNotifications = new List<ELANNotification>();

	/// <summary>Schedules the notification; one already scheduled with the same ID is replaced.</summary>
	public static void sendParametrizedNotification(ELANNotification notification)
	{
		ScheduledNotifications.RemoveAll(n => n.ID == notification.ID);
		ScheduledNotifications.Add(notification);
		UnityEngine.Debug.Log("ELAN stand-in: notification " + notification.ID + " \"" + notification.title + "\": \""
			+ notification.message + "\" in " + notification.delay + " s");
	}

	public static void CancelLocalNotification(int id)
	{
		int removed = ScheduledNotifications.RemoveAll(n => n.ID == id);
		if (removed > 0)
		{
			UnityEngine.Debug.Log("ELAN stand-in: notification " + id + " cancelled");
		}
	}

	public static void CancelAllNotifications()
	{
		ScheduledNotifications.Clear();
		UnityEngine.Debug.Log("ELAN stand-in: all notifications cancelled");
	}
}
