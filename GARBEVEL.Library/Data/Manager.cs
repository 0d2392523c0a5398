using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace GARBEVEL.Library.Data
{
    /// <summary>
    /// Reads and writes the rows of one table of the repository's database.
    /// </summary>
    public class Manager<T> where T : class, IEntity, new()
    {
        private readonly Repository _repository;

        public Manager(Repository repository)
        {
            _repository = repository;
        }

        /// <summary>The first row that matches, or null.</summary>
        public T Find(Expression<Func<T, bool>> predicate)
        {
            lock (_repository.Database.Connection)
            {
                return _repository.Database.Connection.Table<T>().Where(predicate).FirstOrDefault();
            }
        }

        /// <summary>Every row that matches.</summary>
        public List<T> Search(Expression<Func<T, bool>> predicate)
        {
            lock (_repository.Database.Connection)
            {
                return _repository.Database.Connection.Table<T>().Where(predicate).ToList();
            }
        }

        /// <summary>Inserts a new row (ID 0, which then gets its ID), else updates the row with that ID.</summary>
        public bool Save(T entity)
        {
            lock (_repository.Database.Connection)
            {
                var connection = _repository.Database.Connection;
                return (entity.ID == 0 ? connection.Insert(entity) : connection.Update(entity)) > 0;
            }
        }

        /// <summary>Removes the row with that ID.</summary>
        public bool Delete(int id)
        {
            lock (_repository.Database.Connection)
            {
                return _repository.Database.Connection.Delete<T>(id) > 0;
            }
        }
    }
}
