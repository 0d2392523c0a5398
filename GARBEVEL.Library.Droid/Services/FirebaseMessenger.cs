using System.Collections.Generic;
using Android.Content;
using Android.Gms.Common;
using Firebase;
using Firebase.Messaging;
using Xamarin.Forms;

namespace GARBEVEL.Library.Droid.Services
{
	/// <summary>
	/// Firebase messenger.
	/// </summary>
	public class FirebaseMessenger : Library.Services.FirebaseMessenger
	{
		/// <summary>
		/// The refreshed token.
		/// </summary>
		public const string RefreshedToken = "REFRESHED_TOKEN";

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		/// <value>The instance.</value>
		public static new FirebaseMessenger Instance => Library.Services.FirebaseMessenger.Instance as FirebaseMessenger;

		/// <summary>
		/// Gets the keys.
		/// </summary>
		/// <value>The keys.</value>
		public static FirebaseKeys Keys { get; private set; }

		/// <summary>
		/// Log the specified message.
		/// </summary>
		/// <param name="message">Message.</param>
		protected static void Log(string message)
		{
		}

		/// <summary>
		/// Logs the error.
		/// </summary>
		/// <param name="message">Message.</param>
		protected static void LogError(string message)
		{
			// Every error is logged with this prefix, whatever its cause.
			Log("Play Services are unavailable: " + message);
		}

		/// <summary>
		/// Initializes the <see cref="T:GARBEVEL.Library.Droid.Services.FirebaseMessenger"/> class.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="keys">Keys.</param>
		public static void Init(Context context, FirebaseKeys keys)
		{
			// Without Play Services nothing is set up, so Keys stays null and code reading it
			// later fails.
			if (IsPlayServicesAvailable(context))
			{
				Keys = keys;

				var apps = FirebaseApp.GetApps(context);
				// The Firebase app is only created if none exists, so repeated Init calls do not
				// initialise it twice.
				if (apps.Count == 0)
				{
					var options = new FirebaseOptions.Builder()
						.SetApiKey(keys.ApiKey)
						.SetApplicationId(keys.AppID)
						.SetGcmSenderId(keys.SenderID)
						.Build();

					FirebaseApp.InitializeApp(context, options);
				}

				// Instance is the base singleton cast to this type; it is null if that singleton
				// is another class.
				Instance.UpdateLocalSubscriptions();
			}
			else
				LogError($"device is not supported");
		}

		/// <summary>
		/// Checks if Play Services are available.
		/// </summary>
		/// <param name="context">Context.</param>
		public static bool IsPlayServicesAvailable(Context context)
		{
			// Any result other than success means Firebase cannot be used on this device.
			var code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
			if (code == ConnectionResult.Success)
				return true;

			// Only errors the user can fix are logged; others return false silently.
			if (GoogleApiAvailability.Instance.IsUserResolvableError(code))
				LogError(GoogleApiAvailability.Instance.GetErrorString(code));

			return false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GARBEVEL.Library.Droid.Services.FirebaseMessenger"/> class.
		/// </summary>
		public FirebaseMessenger()
		{
			// Both token services send on the same message name, so a token from either one
			// updates subscriptions.
			MessagingCenter.Subscribe<Firebase.InstanceIdService, string>(this, RefreshedToken, (sender, token) => UpdateToken(token));
			MessagingCenter.Subscribe<Firebase.RefreshTokenService, string>(this, RefreshedToken, (sender, token) => UpdateToken(token));
		}

		/// <summary>
		/// Update the token used to identify this device.
		/// </summary>
		/// <param name="token">Token.</param>
		public void UpdateToken(string token)
		{
			Log($"Updated FCM token: {token}");

			// Subscriptions are reapplied because a new token is a new registration.
			UpdateLocalSubscriptions();
		}

		/// <summary>
		/// Subscribes to topics.
		/// </summary>
		/// <param name="topics">Topics.</param>
		public override void SubscribeToTopics(IEnumerable<string> topics)
		{
			foreach (var topic in topics)
			{
				// Each topic is requested on its own; the call returns before the subscription
				// finishes.
				FirebaseMessaging.Instance.SubscribeToTopic(topic);
				Log($"Subscribed to topic: {topic}");
			}
		}

		/// <summary>
		/// Unsubscribes from topics.
		/// </summary>
		/// <param name="topics">Topics.</param>
		public override void UnsubscribeFromTopics(IEnumerable<string> topics)
		{
			foreach (var topic in topics)
			{
				FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
				Log($"Unsubscribed from topic: {topic}");
			}
		}
	}
}
