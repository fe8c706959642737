/*
 * A serialisable bag of account fields. UserInfoUtil fills it from the user API response and reads
 * it when registering or updating an account.
 */
using System;

namespace NordeRex.Model
{
    [Serializable]
    public class UserInfo
    {
        public bool IsFirstLogin { get; set; }

        public string IDMailAddress { get; set; } = string.Empty;

        /// <summary>
        /// Plain text here; UserInfoUtil hashes it before putting it into a request.
        /// </summary>
        public string Password { get; set; } = string.Empty;

        public string CompanyName { get; set; } = string.Empty;

        public string CompanyNameYomi { get; set; } = string.Empty;

        public string DepartmentName { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string UserNameYomi { get; set; } = string.Empty;

        public string TelCode { get; set; } = string.Empty;

        public string PostalCode { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public bool IsMigrating { get; set; } = false;

        /// <summary>
        /// GetUserInfo sets this to true only when the response's del_flag is 1.
        /// </summary>
        public bool IsDeleted { get; set; }
        public string Permission { get; set; } = string.Empty;
        public string LoginDate { get; set; } = string.Empty;
        public string AccessToken { get; set; } = string.Empty;
        public string LoginToken { get; set; } = string.Empty;
        public string Hash { get; set; } = string.Empty;
    }
}
