namespace CrClient.Http
{
    public class ExecuteSupEventArgs
    {
        public bool IsExecute { get; private set; }

        public ExecuteSupEventArgs(bool execute)
        {
            IsExecute = execute;
        }
    }

    /// <summary>
    /// It carries no data beyond the fact that it was raised: IsUpdated is always true.
    /// </summary>
    public class UpdatedEventArgs
    {
        public bool IsUpdated { get; private set; }

        public UpdatedEventArgs()
        {
            IsUpdated = true;
        }
    }

    /// <summary>
    /// Each Change* flag tells whether the matching value is meant to be applied. Values whose flag
    /// is false should be ignored.
    /// </summary>
    public class ChangeSettingsEventArgs
    {
        public int Port { get; private set; }
        public int TimeOut { get; private set; }
        public bool VisibleMessage { get; private set; }
        public bool ChangePort { get; private set; }
        public bool ChangeVisibleMessage { get; private set; }
        public bool ChangeTimeOut { get; private set; }

        public ChangeSettingsEventArgs(int port, bool visibleMessage, int timeout, bool changePort, bool changeVisibleMessage, bool changeTimeOut)
        {
            Port = port;
            VisibleMessage = visibleMessage;
            TimeOut = timeout;
            ChangePort = changePort;
            ChangeVisibleMessage = changeVisibleMessage;
            ChangeTimeOut = changeTimeOut;
        }
    }
}
