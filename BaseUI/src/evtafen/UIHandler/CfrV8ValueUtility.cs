/*
 * Builds JavaScript objects in the embedded Chromium runtime, and every property it sets is
 * read-only.
 */
using Chromium.Remote;

namespace evtafen.UIHandler
{
    public static class CfrV8ValueUtility
    {
        /// <summary>
        /// Wraps a reply in the fixed shape {State, Data, ErrorMessage}, so page scripts can check
        /// State before reading Data.
        /// </summary>
        public static CfrV8Value BuildResult(int state, CfrV8Value data, string error)
        {
            var result = CfrV8Value.CreateObject(new CfrV8Accessor());
            result.SetValue("State", CfrV8Value.CreateInt(state), Chromium.CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("Data", data, Chromium.CfxV8PropertyAttribute.ReadOnly);
            result.SetValue("ErrorMessage", CfrV8Value.CreateString(error), Chromium.CfxV8PropertyAttribute.ReadOnly);
            return result;
        }

        /// <summary>
        /// Extension form of SetValue, so every key added this way is read-only.
        /// </summary>
        public static void BuildObject(this CfrV8Value cfrObj, string key, CfrV8Value value)
        {
            cfrObj.SetValue(key, value, Chromium.CfxV8PropertyAttribute.ReadOnly);
        }

        public static CfrV8Value BuildNewObject()
        {
            return CfrV8Value.CreateObject(new CfrV8Accessor());
        }
    }
}
