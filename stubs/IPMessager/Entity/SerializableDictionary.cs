// Stand-in for FSLib.IPMessager.Entity.SerializableDictionary (LAN messenger library): a dictionary
// kept in the client configuration.
using System.Collections.Generic;

namespace FSLib.IPMessager.Entity
{
    /// <summary>
    /// Dictionary used in configuration classes.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
