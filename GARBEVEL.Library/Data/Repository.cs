using GARBEVEL.Library.Data.SQLite;

namespace GARBEVEL.Library.Data
{
    /// <summary>
    /// Owns the database that every <see cref="Manager{T}"/> of the app shares.
    /// </summary>
    public class Repository
    {
        public Repository(SQLiteDatabase database)
        {
            Database = database;
        }

        public SQLiteDatabase Database { get; }
    }
}
