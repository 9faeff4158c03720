/*
 * Abstract base for person entities, holding name, ID number, phone and address. Each value is
 * backed by a field initialised to an empty string, so reading an unset value gives empty rather
 * than null, while the setters store whatever they receive, including null. Attributes mark every
 * property as displayable, queryable and exportable.
 */
using Selvovio.CCManage.BLL.DAL;
using System.ComponentModel;

namespace Selvovio.CCManage.BLL.DbEntity
{
    /// <summary>
    /// 人员基类
    /// </summary>
    public abstract class Person : Entity
    {

        private string _name = string.Empty;
        private string _idCardNo = string.Empty;
        private string _telephone = string.Empty;
        private string _address = string.Empty;

        /// <summary>
        /// 姓名
        /// </summary>
        [DisplayName("姓名")]
        [ColumnQueryAble]
        [DisplayIndex(1)]
        [ExportAble(true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 身份证
        /// </summary>
        [DisplayName("证件号码")]
        [ColumnQueryAble]
        [DisplayIndex(2)]
        [ExportAble(true)]
        public string IDCardNo
        {
            get { return _idCardNo; }
            set { _idCardNo = value; }
        }   

        /// <summary>
        /// 手机联系方式
        /// </summary>
        [DisplayName("电话号码")]
        [ColumnQueryAble]
        [DisplayIndex(2)]
        [ExportAble(true)]
        public string Telephone
        {
            // Telephone shares DisplayIndex 2 with IDCardNo, so the attribute alone does not
            // decide which of the two comes first.
            get { return _telephone; }
            set { _telephone = value; }
        }

        /// <summary>
        /// 家庭住址
        /// </summary>
        [DisplayName("家庭地址")]
        [ColumnQueryAble]
        [DisplayIndex(3)]
        [ExportAble(true)]
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }      
    }
}
