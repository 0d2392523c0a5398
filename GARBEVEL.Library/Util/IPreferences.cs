namespace GARBEVEL.Library.Util
{
    /// <summary>
    /// Values kept on the device between runs. Put and Remove are batched until Save.
    /// </summary>
    public interface IPreferences
    {
        bool Contains(string key);

        bool Get(string key, bool def);

        int Get(string key, int def);

        float Get(string key, float def);

        string Get(string key, string def);

        IPreferences Put(string key, bool val);

        IPreferences Put(string key, int val);

        IPreferences Put(string key, float val);

        IPreferences Put(string key, string val);

        IPreferences Remove(string key);

        bool Save();
    }
}
