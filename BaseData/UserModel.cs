using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// The logged-in user as the server describes it.
    /// </summary>
    public class UserModel
    {
        /// <summary>The user's id.</summary>
        public int UserID { get; set; }
        /// <summary>The company's id (0 for a personal account).</summary>
        public int CompID { get; set; }
        /// <summary>The account type (2 = company user).</summary>
        public int UserType { get; set; }
        /// <summary>The user's membership state.</summary>
        public int VipState { get; set; }
        /// <summary>The company's membership state.</summary>
        public int CompVipState { get; set; }
        /// <summary>The company's level.</summary>
        public int CompJoinLevel { get; set; }
        /// <summary>The company's verification state.</summary>
        public int CompAuthState { get; set; }
        /// <summary>The user's verification state.</summary>
        public int AuthState { get; set; }
        /// <summary>The token sent with authorised calls.</summary>
        public string Token { get; set; } = "";
        /// <summary>The name shown.</summary>
        public string ViewName { get; set; } = "";
        /// <summary>The real name.</summary>
        public string RealName { get; set; } = "";
        /// <summary>The login name.</summary>
        public string UserName { get; set; } = "";
        /// <summary>The account number.</summary>
        public string Mdt { get; set; } = "";
        /// <summary>The company's name.</summary>
        public string CompName { get; set; } = "";
        /// <summary>The signature.</summary>
        public string Signature { get; set; } = "";
        /// <summary>The company's account number.</summary>
        public string CompMdt { get; set; } = "";
        /// <summary>The phone number.</summary>
        public string Phone { get; set; } = "";
        /// <summary>The e-mail address.</summary>
        public string Email { get; set; } = "";
        /// <summary>The user's permissions.</summary>
        public List<string> UserAuth { get; set; } = new List<string>();
    }
}
