using SQLite;

namespace GARBEVEL.Library.Data.SQLite
{
    /// <summary>
    /// Opens the database file of the configuration and creates a table for each of its types.
    /// </summary>
    public class SQLiteDatabase
    {
        public SQLiteDatabase(ISQLiteConfiguration configuration)
        {
            Connection = new SQLiteConnection(configuration.FilePath);
            foreach (var type in configuration.Types)
            {
                Connection.CreateTable(type);
            }
        }

        public SQLiteConnection Connection { get; }
    }
}
