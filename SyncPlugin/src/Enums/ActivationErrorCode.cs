using Newtonsoft.Json;
using SyncPlugin.Properties;

namespace SyncPlugin.Enums
{
    /// <summary>
    /// Negative values are failures and positive values are accepted states. AlreadyActivate is -5,
    /// out of sequence.
    /// </summary>
    public enum ActivationErrorCode
    {
        SystemError = -4,
        UserNotExist = -3,
        AdminNotRegYet = -2,
        AdminReject = -1,
        CheckSumEarned = 1,
        ReActivate = 2,
        AllowReActivate = 3,
        AlreadyActivate = -5
    }
}
