/*
 * Base SQLite setup that fixes the database file name and the news and user table types.
 * Subclasses supply the file path.
 */
namespace TelleRo.Helpers
{
	using System;
	using GARBEVEL.Library.Data.SQLite;
	using TelleRo.Tables;

	public abstract class SQLiteConfiguration : ISQLiteConfiguration
	{
		public const string FileName = "Garbevel2.db3";

		public abstract string FilePath { get; }

		public Type[] Types
		{
			get
			{
				return
					new[]
					{
						typeof(NewsTable),
						typeof(UserTable)
					};
			}
		}
	}
}
