namespace CrPluginAPI.Abstract
{
    using System.Collections.Generic;

    /// <summary>
    /// Receives an operation passed in over a pipe, named by SelreRaOperationEnum, with its
    /// parameters as a string dictionary.
    /// </summary>
    public interface IPipeMessageListener
    {
        CrResult ReceivePipeMessage(CrPlugin.SelreRaOperationEnum method, Dictionary<string, string> param);
    }
}
