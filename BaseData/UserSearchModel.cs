using System;

namespace BaseData
{
    /// <summary>
    /// A resource the user looked up.
    /// </summary>
    public class UserSearchModel
    {
        /// <summary>
        /// The kind of resource.
        /// </summary>
        public ResType ResType { get; set; }

        /// <summary>
        /// The resource's id.
        /// </summary>
        public int SearchId { get; set; }

        /// <summary>
        /// When it was looked up.
        /// </summary>
        public DateTime SearchTime { get; set; }
    }
}
