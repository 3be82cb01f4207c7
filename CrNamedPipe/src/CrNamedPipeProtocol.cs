/*
 * Holds the serializable message pair for a named-pipe plugin protocol: a request names a plugin,
 * an action and string parameters, and a response returns a signed-byte status, a message and
 * data.
 */
using System.Collections.Generic;
using System.Linq;

namespace CrNamedPipe
{
    /// <summary>
    /// Request for plugin execution.
    /// </summary>
    [System.Serializable]
    public struct CrNamedPipeRequest
    {
        public string Plugin;
        public string Action;
        public Dictionary<string, string> Param;
        public bool RequiresResponse;

        /// <summary>
        /// Param is rendered as semicolon-joined key=value pairs, so entries a=1 and b=2 print as
        /// "a=1;b=2"; a null Param makes Select throw.
        /// </summary>
        public override string ToString()
            => string.Format(
                "plugin - {0}, action - {1}, param - {2}, requires response - {3}",
                Plugin,
                Action,
                string.Join(";", Param.Select(x => x.Key + "=" + x.Value).ToArray()),
                RequiresResponse
            );
    }

    /// <summary>
    /// Response to plugin.
    /// Success is int8.
    /// </summary>
    [System.Serializable]
    public struct CrNamedPipeResponse
    {
        public sbyte Success;
        public string Message;
        public string Data;
    }
}
