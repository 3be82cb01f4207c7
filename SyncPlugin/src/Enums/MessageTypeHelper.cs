using SyncPlugin.Enums;
using System.Windows.Forms;

namespace SyncPlugin.Enums
{
    public static class MessageTypeHelper
    {
        /// <summary>
        /// Information maps to Asterisk, which shows the same icon as Information. Any value not
        /// listed returns None, so an unknown type shows no icon.
        /// </summary>
        public static MessageBoxIcon ToMessageBoxIcon(this MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Information:
                    return MessageBoxIcon.Asterisk;
                case MessageType.Question:
                    return MessageBoxIcon.Question;
                case MessageType.Warning:
                    return MessageBoxIcon.Warning;
                case MessageType.Exclamation:
                    return MessageBoxIcon.Exclamation;
                case MessageType.Error:
                    return MessageBoxIcon.Error;
                default:
                    return MessageBoxIcon.None;
            }
        }
    }
}
