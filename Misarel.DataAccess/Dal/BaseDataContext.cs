/*
 * Provides typed data contexts over a SQLite connection. The base class exposes the table, batch
 * saves inside one transaction, and inserts, updates and deletes that turn SQLite exceptions into
 * UniqueConstraintException or DataException. Subclasses choose between insert and update in Save,
 * either by looking up a stored counterpart or by asking IsNew. KeyUpdatableDataContext adds keyed
 * reads, deletes and updates. When the entity type carries CacheAttribute, it also keeps a shared
 * KeyEntityCache in step: reads fill it, inserts and updates refresh it, deletes and expression
 * updates drop entries, and each new context first sweeps out expired ones.
 */
#region using

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Misarel.DataAccess.Cache;
using Misarel.Entities;
using Misarel.Entities.Base;
using Misarel.Orm;
using Misarel.Utils;
using SQLite;

#endregion

namespace Misarel.DataAccess.Dal
{
    public abstract class BaseDataContext<T> : BaseDataContext
        where T : class, new()
    {
        /// <summary>
        /// Implementations decide between Insert and Update; SaveAll sums the counts they return.
        /// </summary>
        public abstract int Save(T entity);

        
        protected internal virtual TableQuery<T> GetTable()
        {
            return Connection.Table<T>();
        }

        public string TableName
        {
            get
            {
                return GetTable().Table.TableName;
            }
        }

        protected T CreateNew(Action<T> init = null)
        {
            var entity = new T();
            if (init != null)
                init(entity);
            return entity;
        }

        public virtual IEnumerable<T> GetAll()
        {
            return GetTable().AsEnumerable();
        }

        protected virtual ConflictClause OnInsert
        {
            get { return ConflictClause.Abort; }
        }

        protected virtual ConflictClause OnUpdate
        {
            get { return ConflictClause.Abort; }
        }

        /// <summary>
        /// Maps a conflict clause to the text passed as the extra argument of the insert or update.
        /// Abort yields an empty string, and Ignore yields "or Ignore".
        /// </summary>
        protected string GetExtra(ConflictClause extra)
        {
            if (extra == ConflictClause.Abort)
                return "";
            return string.Format("or {0}", extra);
        }

        /// <summary>
        /// The unique-constraint case is caught first, so it becomes UniqueConstraintException. Any
        /// other SQLiteException becomes DataException, with the original kept as the inner
        /// exception.
        /// </summary>
        private int TryCommand(Func<int> command)
        {
            try
            {
                return command();
            }
            catch (UniqueConstraintSQLiteException e)
            {
                throw new UniqueConstraintException(inner: e);
            }
            catch (SQLiteException e)
            {
                throw new DataException(inner: e);
            }
            
        }

        /// <summary>
        /// A FiscalEntity gets its SaveDate stamped by the command.
        /// </summary>
        private int SaveCommand(T entity, Func<int> command)
        {
            var fiscal = entity as FiscalEntity;
            // Both paths go through TryCommand's exception mapping.
            return TryCommand(() => fiscal != null ? fiscal.SetSaveDateAndRunFunc(command) : command());
        }

        protected virtual int Insert(T entity)
        {
            return SaveCommand(entity, () => Connection.Insert(entity, GetExtra(OnInsert)));
        }


        protected virtual int Update(T entity)
        {
            return SaveCommand(entity, () => Connection.Update(entity, GetExtra(OnUpdate)));
        }


        protected virtual int Delete(T entity)
        {
            // Deletes bypass SaveCommand, so no save date is set.
            return TryCommand(() => Connection.Delete(entity));
        }

        public int SaveAll(params T[] entities)
        {
            return SaveAll((IEnumerable<T>) entities);
        }

        public virtual int SaveAll(IEnumerable<T> entities)
        {
            // A null or empty sequence returns 0 without opening a transaction. Otherwise every
            // Save runs inside one transaction and their counts are summed.
            if (entities != null && entities.Any())
                return RunInTransaction(
                    () =>
                    entities.Sum(e => Save(e)));
            return 0;
        }

        public virtual int GetTotalCount()
        {
            return GetTable().Count();
        }
    }

    public abstract class AnctorDataContext<T> : BaseDataContext<T> 
        where T : FiscalEntity, new()
    {

        protected abstract T GetAnctor(T anctor);

        protected override ConflictClause OnInsert
        {
            get
            {
                // A new row is inserted with "or Ignore", so a conflicting insert is skipped
                // instead of aborting.
                return ConflictClause.Ignore;
            }
        }
        public sealed override int Save(T entity)
        {
            // GetAnctor looks up the stored counterpart: when one exists the entity is updated,
            // otherwise it is inserted.
            var c = GetAnctor(entity);
            if (c != null)
                return Update(entity);
            return Insert(entity);
        }
    }

    public abstract class UpdatableDataContext<T> : BaseDataContext<T>
        where T : class, new()
    {
        protected abstract bool IsNew(T entity);

        public override int Save(T entity)
        {
            
            if (IsNew(entity))
                return Insert(entity);
            
            return Update(entity);
        }
    }

    public abstract class KeyUpdatableDataContext<T, K> : UpdatableDataContext<T>
        where T : KeyEntity<K>, new()
        where K : IEquatable<K>
    {
        /// <summary>
        /// A static field in a generic class, so each closed T,K pair has its own cache, shared by
        /// all its contexts. It stays null unless the static constructor finds CacheAttribute on T,
        /// and every member below checks for null.
        /// </summary>
        private static readonly KeyEntityCache<K, T> Cache = null;
        
        static KeyUpdatableDataContext()
        {
            //CacheAttribute check

            var r = ReflectionHelper.GetAttribute<CacheAttribute>(typeof (T), true);


            if (r != null)
                Cache = new KeyEntityCache<K, T>();

        }

        protected abstract K GetKeyByEntity(T entity);


        public KeyUpdatableDataContext()
        {
            // Each new context sweeps out expired entries before use.
            if(Cache != null)
                Cache.RemoveByTime();
        }

        private T GetByIdInner(K id)
        {
            return Connection.Find<T>(id);
        }

        public override IEnumerable<T> GetAll()
        {
            var data = base.GetAll();
            if(Cache == null)return data;
            var dataArray = data.ToArray();
            // A full read replaces the cache contents with the current table.
            Cache.Reload(dataArray);

            return dataArray;
        }


        public virtual T GetById(K id)
        {
            T ret = default(T);

            // With a cache, Cache.GetById consults it and calls GetByIdInner itself for a miss.
            // Without one, the branch below goes straight to Connection.Find.
            if(Cache != null)
            ret = Cache.GetById(id, GetByIdInner);
            
            if (ret == null)
            {
                ret = GetByIdInner(id);
                if(ret != null && Cache != null)
                    Cache.AddOrUpdate(ret);
            }

            return ret;
        }

        #region With ids


        public virtual int DeleteByIds(params K[] ids)
        {
            return RunInTransaction(() =>
                                    {
                                        // Ids are split by DivideEnumerable with a size of 100,
                                        // and each group becomes one table delete on Id
                                        // membership; the counts are summed. Cache entries are
                                        // dropped only after all deletes have run inside the
                                        // transaction.
                                        var ret = CollectionHelper.DivideEnumerable(ids, 100).Select(i => i.ToArray()).Select(x => GetTable()
                                                                          .Delete(
                                                                              v => x.Contains(v.Id))).Sum();
                                        if (Cache != null)
                                            Cache.Remove(ids);

                                        return ret;
                                    });
        }

        protected override int Delete(T entity)
        {
            // The cache entry is removed only after the row delete returns; a translated exception
            // leaves the entry in place.
            var ret = base.Delete(entity);
            if(Cache != null)
                Cache.Remove(entity.Id);

            return ret;
        }

        public ICollection<T> GetByExpression(Expression<Func<T, bool>> expression)
        {
            var ret = GetByExpressionInner(expression).ToList();
            // Every row read is stored in the cache, which stamps it with the current time.
            if(Cache != null)
            ret.ForEach(Cache.AddOrUpdate);

            return ret;
        }

        private TableQuery<T> GetByExpressionInner(Expression<Func<T, bool>> expression)
        {
            
            TableQuery<T> query = GetTable();
            // A null expression queries the whole table.
            if (expression != null)
                query = query.Where(expression);

            return query;
        }

        public int DeleteByExpression(Expression<Func<T, bool>> expression)
        {
            var ret = GetByExpressionInner(expression).Delete();
            // The same predicate is compiled and applied to cached entities, so matches no longer
            // stand in for deleted rows.
            if (Cache != null)
                Cache.Remove(expression);

            return ret;
        }

        public int UpdateByExpression(Expression<Func<T, bool>> where, params Expression<Func<T, bool>>[] sets)
        {
            var ret = GetByExpressionInner(where).Update(sets);
            // Matching cached entries are dropped instead of updated, so the next read loads the
            // new values. The match is judged on the cached values from before the update.
            if(Cache != null)
                Cache.Remove(where);

            return ret;
        }

        public T GetByExpressionFirst(Expression<Func<T, bool>> expression)
        {
            T ret = default(T);

            if(Cache != null)
            ret = Cache.GetByExpressionFirst(expression.Compile());

            if (ret == null)
            {
                ret = GetTable().FirstOrDefault(expression);
                if(ret != null && Cache != null)
                    Cache.AddOrUpdate(ret);

            }

            return ret;
        }

        #endregion

        #region With ids

        private IEnumerable<T> GetByIdsInner(K[] ids)
        {
            // Contains on the id array becomes a membership test in the table query.
            return GetTable().Where(e => ids.Contains(e.Id));
        }

        public virtual ICollection<T> GetByIds(K[] ids)
        {
            if (Cache != null)
                return Cache.GetByIds(ids, enu => GetByIdsInner(enu.ToArray())).ToArray();

            return GetByIdsInner(ids).ToArray();
        }

        

        protected override int Insert(T entity)
        {
            return InsertInner(entity);
        }

        protected override int Update(T entity)
        {
            return UpdateInner(entity);
        }

        private int  InsertInner(T entity)
        {
            // The cache is refreshed only after the base insert succeeds, including its save-date
            // stamping and exception mapping.
            var ret = base.Insert(entity);
            if (Cache != null)
                Cache.AddOrUpdate(entity);

            return ret;
        }


        private int UpdateInner(T entity)
        {
            // A failed update throws before the cache is touched.
            var ret = base.Update(entity);
            if (Cache != null)
                Cache.AddOrUpdate(entity);

            return ret;
        }
        #endregion


    }


    public class EntityDataContext<T>  : KeyUpdatableDataContext<T, int>
        where T : KeyIntEntity, new()
    {
        protected override bool IsNew(T entity)
        {
            // Whether an entity is new comes from its own IsNew flag, and the key is its int Id.
            return entity.IsNew;
        }

        protected override int GetKeyByEntity(T entity)
        {
            return entity.Id;
        }
    }

}
