/*
 * Maps a user's profile to the SQLite table named User, and saves or deletes rows through a shared
 * Manager. The Manager is created on first access from App.Current.Repository and reused
 * afterwards.
 */
using System;
using GARBEVEL.Library.Data;
using SQLite;

namespace TelleRo.Tables
{
    #region User

    [Table("User")]
    public class UserTable : BaseTable, IEntity
    {
        private static Manager<UserTable> _manager;

        public static Manager<UserTable> Manager
        {
            // Created on first read, so App.Current.Repository must already be set when Manager is
            // first used.
            get { return _manager ?? (_manager = new Manager<UserTable>(App.Current.Repository)); }
        }


        public int UserId { get; set; }
        public string Name { get; set; }
        public string Link { get; set; }
        public string Avatar { get; set; }
        public string Description { get; set; }
        public DateTime? BirthDate { get; set; }
        public string FollowCategory { get; set; }
        public string Gender { get; set; }
        public string Country { get; set; }
        
        public bool Delete()
        {
            // Deletes by ID, which is declared outside this class and is separate from UserId.
            return Manager.Delete(ID);
        }


        public bool Save()
        {
            // Passes this object to the shared Manager and returns its result.
            return Manager.Save(this);
        }
    }


    #endregion
}
