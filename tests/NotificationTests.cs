// Local notifications, in the test process: the city projects manager's first spawn check schedules the next timed
// event, and the game hands the device's notification plugin (through the Java bridge) a notification for that
// time; a restart before then schedules no second one.
using System.Linq;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	private static string[] Scheduled(string data)
	{
		int before = AndroidJavaObject.RecordedCalls.Count;
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 3");
		}
		return AndroidJavaObject.RecordedCalls.Skip(before).Where(c => c.Contains("_ScheduleNotification")).ToArray();
	}

	[Fact]
	public void TheNextTimedEventIsScheduledAsALocalNotificationOnce()
	{
		string data = HostRun.NewDataFolder();
		string call = Assert.Single(Scheduled(data));
		long delay = CityProjectsManager.TIMED_EVENT_COOLDOWN + CityProjectsManager.TIMED_EVENT_DURATION;
		Assert.Contains(call, new[] { delay, delay - 1 }.Select(d => "com.wellezo.LocalNotifications.LocalNotifications._ScheduleNotification(city_project_timed, " + d + ", city_project_timed)"));

		Assert.Empty(Scheduled(data));
	}
}
