using System.Reflection;

namespace SyncPlugin.Enums
{
    public class TaskTypeHelper
    {
        public static string GetFriendlyName(TaskType value)
        {
            // Reads the first TextValueAttribute on the enum member. Returns null when the member
            // has none, so callers must handle null.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(TextValueAttribute), false) as TextValueAttribute[];
            if (attributes == null || attributes.Length == 0)
                return null;

            return attributes[0].StringValue;
        }
    }

}
