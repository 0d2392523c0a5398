using Android.App;
using Xamarin.Forms;
using global::Firebase.Iid;

namespace GARBEVEL.Library.Droid.Services.Firebase
{
	/// <summary>
	/// Instance identifier service.
	/// </summary>
	[Service(Exported = true, Name = "org.garbevel.firebase.InstanceIdService")]
	public class InstanceIdService : FirebaseInstanceIdService
	{
		/// <summary>
		/// Raises the token refresh event.
		/// </summary>
		public override void OnTokenRefresh()
		{
			MessagingCenter.Send(this, FirebaseMessenger.RefreshedToken, FirebaseInstanceId.Instance.Token);
		}
	}
}
