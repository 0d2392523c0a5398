using System;
using Android.App;
using Android.Content;
using Android.Preferences;
using GARBEVEL.Library.Util;

namespace GARBEVEL.Library.Droid.Util
{
    /// <summary>
    /// Android implementation of Sticky Preferences
    /// </summary>
    public class Preferences : Library.Util.Preferences
    {
        readonly ISharedPreferences _preferences;

        ISharedPreferencesEditor _editor;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Library.Droid.Preferences"/> class.
        /// </summary>
        public Preferences()
        {
            // Uses the application context, so this instance can outlive any activity.
            _preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Library.Droid.Preferences"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public Preferences(Context context)
        {
            _preferences = PreferenceManager.GetDefaultSharedPreferences(context);
        }

        /// <summary>
        /// Gets the shared preferences.
        /// </summary>
        /// <value>The shared preferences.</value>
        protected ISharedPreferences SharedPreferences
        {
            get { return _preferences; }
        }

        /// <summary>
        /// Gets or sets the shared editor.
        /// </summary>
        /// <value>The shared editor.</value>
        protected ISharedPreferencesEditor SharedEditor
        {
            get
            {
                if (_editor == null)
                {
                    // One editor is shared by all Put and Remove calls until Save, so changes are
                    // batched.
                    _editor = _preferences.Edit();
                }
                return _editor;
            }
            set { _editor = value; }
        }

        /// <summary>
        /// Contains the specified key.
        /// </summary>
        /// <returns><c>true</c> if contains the specified key; otherwise, <c>false</c>.</returns>
        /// <param name="key">Key.</param>
        public override bool Contains(string key)
        {
            return SharedPreferences.Contains(key);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="def">Def.</param>
        public override bool Get(string key, bool def)
        {
            return SharedPreferences.GetBoolean(key, def);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="def">Def.</param>
        public override int Get(string key, int def)
        {
            return SharedPreferences.GetInt(key, def);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="def">Def.</param>
        public override float Get(string key, float def)
        {
            return SharedPreferences.GetFloat(key, def);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="def">Def.</param>
        public override string Get(string key, string def)
        {
            return SharedPreferences.GetString(key, def);
        }

        /// <summary>
        /// Puts the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="val">Value.</param>
        public override IPreferences Put(string key, string val)
        {
            // Nothing is written to storage until Save is called.
            SharedEditor.PutString(key, val);
            return this;
        }

        /// <summary>
        /// Puts the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="val">Value.</param>
        public override IPreferences Put(string key, float val)
        {
            SharedEditor.PutFloat(key, val);
            return this;
        }

        /// <summary>
        /// Puts the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="val">Value.</param>
        public override IPreferences Put(string key, int val)
        {
            SharedEditor.PutInt(key, val);
            return this;
        }

        /// <summary>
        /// Puts the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="val">Value.</param>
        public override IPreferences Put(string key, bool val)
        {
            SharedEditor.PutBoolean(key, val);
            return this;
        }

        /// <summary>
        /// Removes the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        public override IPreferences Remove(string key)
        {
            SharedEditor.Remove(key);
            return this;
        }

        /// <summary>
        /// Save this instance.
        /// </summary>
        public override bool Save()
        {
            // Commit writes synchronously and returns whether it succeeded.
            bool result = SharedEditor.Commit();
            // Dropping the editor makes the next change start a fresh batch.
            SharedEditor = null;
            return result;
        }
    }
}
