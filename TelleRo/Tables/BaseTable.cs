/*
 * Gives every derived SQLite row an auto-incrementing integer key stored in column _id.
 */
using TelleRo.Tables;
using SQLite;

namespace TelleRo.Tables
{
    public abstract class BaseTable
    {
        [PrimaryKey, AutoIncrement, Column("_id")]
        public int ID
        {
            get;
            set;
        }
    }
}
