/*
 * Forces a new Firebase messaging token when started by its intent action. It deletes the current
 * token and instance ID, then requests a fresh token for the configured sender. It broadcasts that
 * token under RefreshedToken, where FirebaseMessenger picks it up to update subscriptions.
 */
using Android.App;
using Android.Content;
using Xamarin.Forms;
using global::Firebase.Iid;
using System;

namespace GARBEVEL.Library.Droid.Services.Firebase
{
	/// <summary>
	/// Refresh token service.
	/// </summary>
	[IntentFilter(new[] { "GARBEVEL.Library.Droid.Services.Firebase.RefreshTokenService" })]
	[Service]
	public class RefreshTokenService : IntentService
	{
		/// <summary>
		/// Raises the handle intent event.
		/// </summary>
		/// <param name="intent">Intent.</param>
		protected override void OnHandleIntent(Intent intent)
		{
			try
			{
				var instanceId = FirebaseInstanceId.Instance;
				var oldToken = instanceId.GetToken(FirebaseMessenger.Keys.SenderID, "FCM");
				instanceId.DeleteToken(FirebaseMessenger.Keys.SenderID, "FCM");
				instanceId.DeleteInstanceId();

				var newToken = instanceId.GetToken(FirebaseMessenger.Keys.SenderID, "FCM");
				MessagingCenter.Send(this, FirebaseMessenger.RefreshedToken, newToken);
			}
			catch (Exception)
			{
			}
		}
	}
}
