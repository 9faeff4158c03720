/*
 * Keeps an in-memory list of entities in step with a SQLite table. Each change is turned into SQL
 * text by SQLGenerator, run through ExcuteCmd, mirrored in the list and announced through
 * EntityAdded. Rows can also be staged with AddToCache and written later in one pass by
 * SaveChanges, which raises SaveFinished at the end. Every entity is cast to IEntity at run time,
 * so TEntity must implement it.
 */
using Selvovio.CCManage.BLL.DAL;
using Selvovio.CCManage.BLL.DbEntity;
using Selvovio.DBUtility.SQLite;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace Selvovio.CCManage.BLL
{
    /// <summary>
    /// The table is itself the list of loaded rows. addedEntities is a second list holding only the
    /// rows staged but not yet inserted, and every staged row is in both lists.
    /// </summary>
    public class DbTable<TEntity> : List<TEntity>
    {
        private List<TEntity> addedEntities = new List<TEntity>();

        /// <summary>
        /// 获取将要更改数据的对象
        /// </summary>
        public List<TEntity> AddEntities
        {
            get
            {
                // Returns a copy, so a caller adding to or clearing the result does not change
                // what SaveChanges will insert.
                return this.addedEntities.ToList();
            }
        }
        /// <summary>
        /// 保存数据完成事件
        /// </summary>
        public event EventHandler SaveFinished;

        private void OnSaveFinished()
        {
            if (SaveFinished != null)
            {
                SaveFinished(this, new EventArgs());
            }
        }

        /// <summary>
        /// 处理编辑数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void EntityChangedEventHandler(object sender, EntityChangedEventArgs e);

        /// <summary>
        /// 数据发生改变后发生
        /// </summary>
        public event EntityChangedEventHandler EntityAdded;

        /// <summary>
        /// Raised for adds, updates and removals alike; the args carry only the entity, not the
        /// kind of change.
        /// </summary>
        private void OnEneityChanged(TEntity entity)
        {
            if (EntityAdded != null)
            {
                EntityAdded(this, new EntityChangedEventArgs(entity));
            }
        }

        #region 公共功能

        /// <summary>
        /// 直接把数据保存到数据中
        /// </summary>
        /// <param name="entity"></param>
        public void AddToDatabase(TEntity entity)
        {
            try
            {
                // The cast goes through object because TEntity has no IEntity constraint. A type
                // that does not implement IEntity fails here with InvalidCastException before
                // anything is written.
                this.ExcuteCmd(SQLGenerator.Insert((IEntity)(object)entity));

                // The row enters the list only after the insert succeeds, so a failed insert
                // leaves both the list and the listeners untouched.
                this.Add(entity);

                this.OnEneityChanged(entity);
            }
            catch (SQLiteException ex)
            {
                // Error code 19 is rewritten as a duplicate message built from the text after the
                // first colon, so "A: B" becomes " B重复". Any other SQLite error is rethrown.
                if (ex.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    throw new Exception(string.Format("{0}重复", ex.Message.Split(':')[1]));
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 直接把数据保存到数据中
        /// </summary>
        /// <param name="entities"></param>
        public void AddRangeToDataBase(DbTable<TEntity> entities)
        {
            StringBuilder builder = new StringBuilder();
            foreach (TEntity e in entities)
            {
                // All inserts are joined into one command string. This list is not changed and no
                // events fire, so the rows do not appear in this table.
                builder.Append(SQLGenerator.Insert((IEntity)(object)e));
            }

            this.ExcuteCmd(builder.ToString());
        }

        /// <summary>
        /// 把数据加载到缓存中
        /// </summary>
        /// <param name="entity"></param>
        public void AddToCache(TEntity entity)
        {
            this.addedEntities.Add(entity);

            this.Add(entity);
        }
        /// <summary>
        /// 从数据库中删除数据
        /// </summary>
        /// <param name="entity"></param>
        public void RemoveFromDatabase(TEntity entity)
        {
            // The delete runs first; if it throws, the entity stays in the list and no event is
            // raised.
            this.ExcuteCmd(SQLGenerator.Delete((IEntity)(object)entity));

            this.Remove(entity);
            this.OnEneityChanged(entity);
        }

        /// <summary>
        /// 更新数据库数据
        /// </summary>
        /// <param name="entity"></param>
        public void Update(TEntity entity)
        {
            // Only the database row changes. The list is not touched, and listeners receive the
            // same instance that was passed in.
            this.ExcuteCmd(SQLGenerator.Update((IEntity)(object)entity));

            this.OnEneityChanged(entity);
        }

        public static DbTable<IEntity> Parse(IEnumerable<TEntity> source)
        {
            // Builds a new IEntity table from any sequence by casting each element; nothing is
            // written to the database and no events fire.
            DbTable<IEntity> resultTable = new DbTable<IEntity>();
            foreach (TEntity e in source)
            {
                resultTable.Add((IEntity)(object)e);
            }

            return resultTable;
        }
        /// <summary>
        /// 执行DML命令
        /// </summary>
        /// <param name="dmlString"></param>
        private void ExcuteCmd(string dmlString)
        {
            // Each command opens and disposes its own connection, so separate calls share no
            // transaction. A batch from AddRangeToDataBase runs as one command.
            using (SQLiteConnection conn = new SQLiteConnection(DbContext.dbConnectionString))
            {
                SQLiteHelper.ExecuteNonQuery(SQLiteHelper.CreateCommand(conn, dmlString, new SQLiteParameter[0]));
            }
        }

        /// <summary>
        /// 保存修改数据到数据库中
        /// </summary>
        public void SaveChanges()
        {
            // Inserts each staged row in order and raises EntityAdded for each one; the rows are
            // already in the list from AddToCache. Each inserted row leaves addedEntities, so if an
            // insert throws, only the rows not yet inserted stay staged and SaveFinished is not
            // raised.
            foreach (TEntity item in this.AddEntities)
            {
                this.ExcuteCmd(SQLGenerator.Insert((IEntity)(object)item));
                this.addedEntities.Remove(item);
                this.OnEneityChanged(item);

            }

            this.addedEntities.Clear();

            this.OnSaveFinished();
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void ClearCache()
        {
            // Only the pending list is emptied. The rows stay in the table itself, but SaveChanges
            // will no longer insert them.
            this.addedEntities.Clear();
        }

        public void RemoveCacheItem(TEntity entity)
        {
            // Undoes AddToCache by dropping the entity from both lists.
            this.addedEntities.Remove(entity);
            this.Remove(entity);

        }
        #endregion
    }

    /// <summary>
    /// AddItem is typed as object, so handlers cast it back to the entity type.
    /// </summary>
    public class EntityChangedEventArgs : EventArgs
    {
        public EntityChangedEventArgs(object addItem)
        {
            this.AddItem = addItem;
        }
        /// <summary>
        /// 获取添加的数据
        /// </summary>
        public object AddItem
        {
            get;
            set;
        }
    }
}
