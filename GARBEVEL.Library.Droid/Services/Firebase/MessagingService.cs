using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using global::Firebase.Messaging;

namespace GARBEVEL.Library.Droid.Services.Firebase
{
	/// <summary>
	/// Messaging service.
	/// </summary>
	public abstract class MessagingService : FirebaseMessagingService
	{
		/// <summary>
		/// These keys match names used in Firebase message extras and are copied onto the launch
		/// intent.
		/// </summary>
		const string SenderIDKey = "from";
		const string MessageIDKey = "google.message_id";
		const string MessageTimeKey = "google.sent_time";
		const string PackageIDKey = "collapse_key";
		const string SoundKey = "gcm.notification.sound";
		const string TitleKey = "gcm.notification.title";
		const string TextKey = "gcm.notification.body";

		/// <summary>
		/// Creates the launch intent.
		/// </summary>
		/// <returns>The launch intent.</returns>
		protected abstract Intent CreateLaunchIntent();

		/// <summary>
		/// Gets the small icon for a specific message.
		/// </summary>
		/// <returns>The small icon.</returns>
		/// <param name="notification">Notification.</param>
		protected abstract int GetSmallIcon(RemoteMessage.Notification notification);

		/// <summary>
		/// Raises the handle intent event.
		/// </summary>
		/// <param name="intent">Intent.</param>
		public override void HandleIntent(Intent intent)
		{
			// Every extra is passed on as data before the base class handles the intent, so data
			// arrives even for notification messages.
			if (intent.Extras != null)
			{
				var data = new Dictionary<string, string>();
				foreach (var key in intent.Extras.KeySet())
				{
					// A null extra value would throw here.
					data[key] = intent.Extras.Get(key).ToString();
				}
				OnReceivedData(data);
			}

			base.HandleIntent(intent);
		}

		/// <summary>
		/// Raises the message received event.
		/// </summary>
		/// <param name="message">Message.</param>
		public override void OnMessageReceived(RemoteMessage message)
		{
			var notification = message.GetNotification();
			if (notification != null)
			{
				// Only messages with a notification part are shown; pure data messages produce
				// nothing here.
				OnReceivedNotification(notification);

				var intent = CreateMessageIntent(message);
				var manager = NotificationManager.FromContext(this);
				// Id 0 is always used, so each new notification replaces the previous one.
				manager.Notify(0, CreateNotification(notification, intent));
			}
		}

		/// <summary>
		/// Called when a notification is received.
		/// </summary>
		/// <param name="notification">Notification.</param>
		protected virtual void OnReceivedNotification(RemoteMessage.Notification notification)
		{
		}

		/// <summary>
		/// Called when silent data is received.
		/// </summary>
		/// <param name="data">Data.</param>
		protected virtual void OnReceivedData(IDictionary<string, string> data)
		{
			foreach (var pair in data)
			{
			}
		}

		/// <summary>
		/// Creates the message intent.
		/// </summary>
		/// <returns>The message intent.</returns>
		/// <param name="message">Message.</param>
		Intent CreateMessageIntent(RemoteMessage message)
		{
			// ClearTop brings an existing launch activity to the front instead of stacking a new
			// one.
			return CreateLaunchIntent()
				.PutExtra(SenderIDKey, FirebaseMessenger.Keys.SenderID)
				.PutExtra(MessageIDKey, message.MessageId)
				.PutExtra(MessageTimeKey, message.SentTime)
				.PutExtra(PackageIDKey, message.CollapseKey)
				.AddFlags(ActivityFlags.ClearTop);
		}

		/// <summary>
		/// Creates the notification.
		/// </summary>
		/// <returns>The notification.</returns>
		/// <param name="notification">Notification.</param>
		/// <param name="intent">Intent.</param>
		Notification CreateNotification(RemoteMessage.Notification notification, Intent intent)
		{
			// Request code 0 with OneShot means each pending intent fires once and a new one
			// replaces the last.
			var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);
			var builder = new Notification.Builder(this)
				.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
				.SetSmallIcon(GetSmallIcon(notification))
				.SetContentTitle(notification.Title)
				.SetContentText(notification.Body)
				.SetContentIntent(pendingIntent)
				.SetAutoCancel(true);
			
			return builder.Build();
		}
	}
}
