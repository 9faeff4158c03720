/*
 * Turns an entity into SQL text for the table named by its EntityName. The text is run without
 * parameters (DbTable.ExcuteCmd, AddRangeToDataBase joins several inserts into one command), so
 * every value is written as a quoted literal with its single quotes doubled.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Selvovio.CCManage.BLL.DbEntity;

namespace Selvovio.CCManage.BLL.DAL
{
    public class SQLGenerator
    {
        /// <summary>
        /// 查询全部可查询列;外键列从其所在表读取
        /// </summary>
        public static string Query(IEntity entity)
        {
            var columns = entity.GetProperties(false).Select(p =>
            {
                var fk = GetForeginKey(p);
                if (fk == null)
                    return p.Name;
                return string.Format("(select {0} from {1} where {1}.{2} = {3}.{4}) as {5}", fk.Column, fk.Table, fk.Key, entity.EntityName, fk.ForeginKey, p.Name);
            });
            return string.Format("select {0} from {1}", string.Join(",", columns), entity.EntityName);
        }

        public static string Insert(IEntity entity)
        {
            var columns = GetStoredProperties(entity);
            return string.Format("insert into {0}({1}) values({2});", entity.EntityName,
                string.Join(",", columns.Select(p => p.Name)),
                string.Join(",", columns.Select(p => Quote(p.GetValue(entity, null)))));
        }

        public static string Update(IEntity entity)
        {
            return string.Format("update {0} set {1} where {2}", entity.EntityName,
                string.Join(",", GetStoredProperties(entity).Select(p => p.Name + "=" + Quote(p.GetValue(entity, null)))),
                GetKeyCondition(entity));
        }

        public static string Delete(IEntity entity)
        {
            return string.Format("delete from {0} where {1}", entity.EntityName, GetKeyCondition(entity));
        }

        private static PropertyInfo[] GetStoredProperties(IEntity entity)
        {
            return entity.GetNoIdentityProperties().Where(p => GetForeginKey(p) == null).ToArray();
        }

        private static string GetKeyCondition(IEntity entity)
        {
            return string.Join(" and ", entity.GetPrimaryKeyProperties().Select(p => p.Name + "=" + Quote(p.GetValue(entity, null))));
        }

        private static ForeginKeyAttribute GetForeginKey(PropertyInfo property)
        {
            return (ForeginKeyAttribute)property.GetCustomAttributes(typeof(ForeginKeyAttribute), false).FirstOrDefault();
        }

        /// <summary>
        /// bool as True/False, enum as its name, DateTime as yyyy-MM-dd HH:mm:ss, null as ''
        /// </summary>
        private static string Quote(object value)
        {
            string text;
            if (value == null)
                text = string.Empty;
            else if (value is DateTime)
                text = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            else
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return "'" + text.Replace("'", "''") + "'";
        }
    }
}
