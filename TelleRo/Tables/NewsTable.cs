/*
 * Maps one news post to a row of the SQLite "News" table. Saving and deleting go through one
 * Manager shared by all rows, which is built from App.Current.Repository the first time it is
 * needed.
 */
using System;
using GARBEVEL.Library.Data;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using Xamarin.Forms;
using SQLite;

namespace TelleRo.Tables
{
    [Table("News")]
    public class NewsTable : BaseTable,IEntity
    {
        private static Manager<NewsTable> _manager;

        public static Manager<NewsTable> Manager
        {
            get
            {
                // The manager is created on first access, so App.Current.Repository must be set
                // before any row is saved or deleted.
                if (_manager == null)
                {
                    _manager = new Manager<NewsTable>(App.Current.Repository);
                }

                return _manager;
            }
        }

        public string ImageUrl { set; get; }
        public DateTime PublishedDate { get; set; }
        public DateTime PublishedDateGMT { get; set; }
        public string Title { set; get; }
        public string AppContent { set; get; }
        public string AuthorName { set; get; }
        public int AuthorId { set; get; }
        public string Content { set; get; }
        public string Excerpt { set; get; }
        public string CategoryId { set; get; }
        /// <summary>
        /// NewsId is separate from the inherited local key ID. The view models match posts by
        /// NewsId when they merge result lists.
        /// </summary>
        public int NewsId { set; get; }
        public string LikeCount { get; set; }
        public string RawCategories { get; set; }
        public string Link { get; set; }
        public double ImageHeight { get; set; }
        public bool Delete()
        {
            return Manager.Delete(ID);
        }

        public bool Save()
        {
           return Manager.Save(this);
        }
    }
}
