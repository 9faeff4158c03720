/*
 * Attributes that control how entity properties are shown, edited and exported, and the Entity
 * base class that reads them by reflection. Entity gathers its public properties and filters them
 * by the DAL attributes ColumnQueryAble, IDentity and PrimaryKey, or by ExportAble. It sorts each
 * result with Reorder by DisplayIndex.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Selvovio.CCManage.BLL.DbEntity
{
    public class DisplayByPercentAttribute : Attribute
    {
        public DisplayByPercentAttribute()
        {
        }
    }

    public class DisplayFormatAttribute : Attribute
    {
        public DataFormat Format { get; set; }
        public DisplayFormatAttribute(DataFormat format)
        {
            Format = format;
        }
    }

    /// <summary>
    /// Limited to properties; Index is unsigned, so negative positions cannot be given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    class DisplayIndexAttribute : Attribute
    {
        public uint Index { get; set; }
        public DisplayIndexAttribute(uint index)
        {
            Index = index;
        }
    }

    public class EditAbleAttribute : Attribute
    {
        public bool EditAble { get; set; }
        public EditAbleAttribute(bool editAble)
        {
            EditAble = editAble;
        }
    }


    public abstract class Entity : IEntity
    {
        /// <summary>
        /// The runtime class name, for example CashTrade for a CashTrade instance.
        /// </summary>
        [Browsable(false)]
        public string EntityName { get { return this.GetType().Name; } }
        public System.Reflection.PropertyInfo[] GetProperties()
        {
            // Type.GetProperties returns public instance and static properties, including
            // inherited ones; Reorder then sorts this array in place.
            System.Reflection.PropertyInfo[] tmp = GetType().GetProperties();
            this.Reorder(tmp);
            return tmp;
        }

        public System.Reflection.PropertyInfo[] GetProperties(bool showAll)
        {
            // false keeps only properties whose first ColumnQueryAble attribute has QueryAble
            // true; a property without the attribute is dropped.
            if (showAll) return this.GetProperties();
            else
                return GetProperties().Where(p => ((p.GetCustomAttributes(typeof(DAL.ColumnQueryAbleAttribute), false) != null) && (p.GetCustomAttributes(typeof(DAL.ColumnQueryAbleAttribute), false).Length != 0) && ((DAL.ColumnQueryAbleAttribute[])p.GetCustomAttributes(typeof(DAL.ColumnQueryAbleAttribute), false))[0].QueryAble)).ToArray();
        }

        public System.Reflection.PropertyInfo[] GetNoIdentityProperties()
        {
            // Starts from the queryable list and drops any property marked IDentity, such as CDID
            // on CashTrade.
            var tmp = GetProperties(false).Where(p => ((p.GetCustomAttributes(typeof(DAL.IDentityAttribute), false) == null) || (p.GetCustomAttributes(typeof(DAL.IDentityAttribute), false).Length == 0))).ToArray();
            this.Reorder(tmp);
            return tmp;
        }

        public System.Reflection.PropertyInfo[] GetPrimaryKeyProperties()
        {
            // A PrimaryKey property lacking ColumnQueryAble(true) is not returned, because only
            // the queryable list is searched.
            var tmp = GetProperties(false).Where(p => ((p.GetCustomAttributes(typeof(DAL.PrimaryKeyAttribute), false) != null) && (p.GetCustomAttributes(typeof(DAL.PrimaryKeyAttribute), false).Length != 0))).ToArray();
            this.Reorder(tmp);
            return tmp;
        }


        /// <summary>
        /// 列重排序
        /// </summary>
        /// <param name="org"></param>
        public void Reorder(PropertyInfo[] org)
        {
            // Sorts the given array in place: properties with DisplayIndex come first by ascending
            // Index, and those without go last, so indexes 5, none and 2 end as 2, 5, none.
            Array.Sort(org, (p1, p2) =>
            {
                if (p1 == p2)
                    return 0;

                var d1 = (DisplayIndexAttribute[])p1.GetCustomAttributes(typeof(DisplayIndexAttribute), false);
                var d2 = (DisplayIndexAttribute[])p2.GetCustomAttributes(typeof(DisplayIndexAttribute), false);
                if ((d2 == null) || (d2.Length == 0))
                    return ((d1 == null) || (d1.Length == 0)) ? 0 : -1;
                if ((d1 == null) || (d1.Length == 0))
                    return 1;


                if (d1[0].Index > d2[0].Index)
                    return 1;
                return d1[0].Index == d2[0].Index ? 0 : -1;

            });
        }

        private string _description = string.Empty;

        /// <summary>
        /// Free-text description, empty by default and overridable; hidden from grids.
        /// </summary>
        [Browsable(false)]
        public virtual string Description { get { return _description; } set { _description = value; } }

        public System.Reflection.PropertyInfo[] GetExportAbleProperties()
        {
            // Starts from all properties and keeps any with an ExportAble attribute whatever its
            // boolean value, so ExportAble(false) still exports.
            var tmp = GetProperties(true).Where(p => ((p.GetCustomAttributes(typeof(ExportAbleAttribute), false) != null) && (p.GetCustomAttributes(typeof(ExportAbleAttribute), false).Length != 0))).ToArray();
            this.Reorder(tmp);

            return tmp;
        }
    }

    /// <summary>
    /// Internal, like DisplayIndexAttribute, so only this assembly can apply it.
    /// </summary>
    class ExportAbleAttribute : Attribute
    {
        public bool ExportAble { get; set; }

        public ExportAbleAttribute(bool exportAble)
        {
            ExportAble = exportAble;
        }
    }
}
