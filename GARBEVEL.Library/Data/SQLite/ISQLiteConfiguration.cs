using System;

namespace GARBEVEL.Library.Data.SQLite
{
    /// <summary>
    /// Where the database file lies and which table types it holds.
    /// </summary>
    public interface ISQLiteConfiguration
    {
        string FilePath { get; }

        Type[] Types { get; }
    }
}
