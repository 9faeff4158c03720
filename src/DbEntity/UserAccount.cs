/*
 * User login account holding a login name, the MD5 hash of the password and a session ID.
 * CheckPassword hashes the given input and compares it with the stored hash. ModifyPassword stores
 * the hash of the new password and writes the account back through DbContext.
 */
using Selvovio.CCManage.BLL.DAL;
using Selvovio.CCManage.Main;

namespace Selvovio.CCManage.BLL.DbEntity
{
    public class UserAccount : Entity
    {
        [PrimaryKey]
        [IDentity]
        [ColumnQueryAble]
        public int ACID
        {
            get;
            set;
        }

        [ColumnQueryAble]
        public string LoginName
        {
            get;
            set;
        }

        [ColumnQueryAble]
        public string Password
        {
            get;
            set;
        }

        [ColumnQueryAble]
        public string SessionID
        {
            get;
            set;
        }

        /// <summary>
        /// 检查登录密码是否正确
        /// </summary>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public bool CheckPassword(string password)
        {
            // A plain string comparison, so it succeeds only when the stored Password was produced
            // by the same MD5Encrypt.
            return EncryptUtils.MD5Encrypt(password) == Password;
        }

        public void ModifyPassword(string newPwd)
        {
            Password = EncryptUtils.MD5Encrypt(newPwd);
            // Saves the whole entity right after the hash changes, so the new password applies
            // without a separate save.
            DbContext.Instance.UserAccounts.Update(this);
        }
    }
}
