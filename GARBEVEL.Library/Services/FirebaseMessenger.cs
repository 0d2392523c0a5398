using System.Collections.Generic;

namespace GARBEVEL.Library.Services
{
    /// <summary>
    /// Firebase push messaging; each platform subscribes the device to topics. The messenger made last is
    /// the Instance.
    /// </summary>
    public abstract class FirebaseMessenger
    {
        protected FirebaseMessenger()
        {
            Instance = this;
        }

        public static FirebaseMessenger Instance { get; protected set; }

        /// <summary>The topics this device follows.</summary>
        protected ICollection<string> LocalSubscriptions { get; } = new List<string>();

        public abstract void SubscribeToTopics(IEnumerable<string> topics);

        public abstract void UnsubscribeFromTopics(IEnumerable<string> topics);

        /// <summary>Subscribes the device again to the topics it follows, as a new registration needs.</summary>
        public void UpdateLocalSubscriptions()
        {
            SubscribeToTopics(LocalSubscriptions);
        }

        /// <summary>The Firebase project the app sends and receives through.</summary>
        public class FirebaseKeys
        {
            public string ApiKey { get; set; }

            public string AppID { get; set; }

            public string SenderID { get; set; }
        }
    }
}
