/*
 * Implements IPreferences with every member abstract, so each platform subclass supplies the whole
 * store. Put and Remove return IPreferences, so calls can be chained before a final Save.
 */
namespace GARBEVEL.Library.Util
{
    /// <summary>
    /// Sticky preferences; each platform keeps them in its own store.
    /// </summary>
    public abstract class Preferences : IPreferences
    {
        public abstract bool Contains(string key);

        public abstract bool Get(string key, bool def);

        public abstract int Get(string key, int def);

        public abstract float Get(string key, float def);

        public abstract string Get(string key, string def);

        public abstract IPreferences Put(string key, bool val);

        public abstract IPreferences Put(string key, int val);

        public abstract IPreferences Put(string key, float val);

        public abstract IPreferences Put(string key, string val);

        public abstract IPreferences Remove(string key);

        /// <summary>
        /// Returns whether the batched Put and Remove changes were written.
        /// </summary>
        public abstract bool Save();
    }
}
