namespace BaseData.Model
{
    /// <summary>
    /// The account shown by a user menu item (its Tag).
    /// </summary>
    public class MenuItemModel
    {
        /// <summary>The name shown.</summary>
        public string Name { get; set; }
        /// <summary>The account number.</summary>
        public string Mdt { get; set; }
        /// <summary>The company's name.</summary>
        public string CompName { get; set; }
        /// <summary>The account type (2 = company user).</summary>
        public int UserType { get; set; }
    }
}
