// Stand-in for the Com.OneSignal package, which can't be had here. OneSignal.Current keeps the
// handlers its builder was given and the device's tags; when the user opens a notification on the
// device (OneSignal.Open), its additional data reaches the NotificationOpened handler on the main
// thread, or waits for EndInit when the app has not set the handler up yet (a cold start).
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal.Abstractions;
using Xamarin.Forms;

namespace Com.OneSignal.Abstractions
{
    public delegate void NotificationReceived(OSNotification notification);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption
    {
        Notification,
    }

    public class OSNotificationPayload
    {
        public string body;
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    public interface IOneSignal
    {
        IReadOnlyDictionary<string, string> Tags { get; }
        OneSignal.Builder StartInit(string appId);
        void SetSubscription(bool enable);
        void SendTags(IDictionary<string, string> tags);
        void DeleteTags(IList<string> keys);
    }
}

namespace Com.OneSignal
{
    public class OneSignal : IOneSignal
    {
        readonly object _Gate = new object();
        readonly Dictionary<string, string> _Tags = new Dictionary<string, string>();
        readonly List<OSNotificationOpenedResult> _Waiting = new List<OSNotificationOpenedResult>();
        Builder _Started;
        bool _Subscribed = true;

        public static IOneSignal Current { get; } = new OneSignal();

        public IReadOnlyDictionary<string, string> Tags
        {
            get { lock (_Gate) return new Dictionary<string, string>(_Tags); }
        }

        /// <summary>
        /// The user opens a notification carrying this data on the device.
        /// </summary>
        public static void Open(IDictionary<string, object> additionalData)
        {
            var result = new OSNotificationOpenedResult
            {
                notification = new OSNotification
                {
                    payload = new OSNotificationPayload { additionalData = new Dictionary<string, object>(additionalData) }
                }
            };
            var current = (OneSignal)Current;
            lock (current._Gate)
            {
                if (!current._Subscribed)
                    return;
                current._Waiting.Add(result);
            }
            current.Deliver();
        }

        public Builder StartInit(string appId)
        {
            return new Builder(this);
        }

        public void SetSubscription(bool enable)
        {
            lock (_Gate)
                _Subscribed = enable;
        }

        public void SendTags(IDictionary<string, string> tags)
        {
            lock (_Gate)
            {
                foreach (var tag in tags)
                    _Tags[tag.Key] = tag.Value;
            }
        }

        public void DeleteTags(IList<string> keys)
        {
            lock (_Gate)
            {
                foreach (var key in keys)
                    _Tags.Remove(key);
            }
        }

        void Deliver()
        {
            NotificationOpened opened;
            List<OSNotificationOpenedResult> results;
            lock (_Gate)
            {
                opened = _Started?.Opened;
                if (opened == null)
                    return;
                results = _Waiting.ToList();
                _Waiting.Clear();
            }
            foreach (var result in results)
                Device.BeginInvokeOnMainThread(() => opened(result));
        }

        public class Builder
        {
            readonly OneSignal _OneSignal;

            internal Builder(OneSignal oneSignal)
            {
                _OneSignal = oneSignal;
            }

            internal NotificationReceived Received { get; private set; }
            internal NotificationOpened Opened { get; private set; }

            public Builder HandleNotificationReceived(NotificationReceived handler)
            {
                Received = handler;
                return this;
            }

            public Builder HandleNotificationOpened(NotificationOpened handler)
            {
                Opened = handler;
                return this;
            }

            /// <summary>
            /// The prompt and in-app browser settings: nothing on this device asks or opens.
            /// </summary>
            public Builder Settings(Dictionary<string, bool> settings)
            {
                return this;
            }

            /// <summary>
            /// How a notification that arrives in the foreground shows: this device only opens them.
            /// </summary>
            public Builder InFocusDisplaying(OSInFocusDisplayOption display)
            {
                return this;
            }

            public void EndInit()
            {
                lock (_OneSignal._Gate)
                    _OneSignal._Started = this;
                _OneSignal.Deliver();
            }
        }
    }
}
