using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace CrPluginAPI
{
    /// <summary>
    /// Пункт меню трея; пустой текст - разделитель
    /// </summary>
    public class CrMenuItem
    {
        public string Text { get; set; }

        public Stream Icon { get; set; }

        public EventHandler OnClick { get; set; }

        public List<CrMenuItem> Items { get; set; }

        /// <summary>
        /// Empty text means this item is a separator.
        /// </summary>
        public CrMenuItem() : this(string.Empty) { }

        public CrMenuItem(string text) : this(text, null) { }

        public CrMenuItem(string text, EventHandler onClick) : this(text, null, onClick) { }

        /// <summary>
        /// Each item gets its own new child list.
        /// </summary>
        public CrMenuItem(string text, Stream icon, EventHandler onClick) : this(text, icon, onClick, new List<CrMenuItem>()) { }

        public CrMenuItem(string text, Stream icon, EventHandler onClick, List<CrMenuItem> items)
        {
            Text = text;
            Icon = icon;
            OnClick = onClick;
            // Items is never null after construction; a null list is replaced with an empty one.
            Items = items ?? new List<CrMenuItem>();
        }
    }

    /// <summary>
    /// Иконка трея, которую устанавливает плагин во время работы
    /// </summary>
    public class ActiveIcon
    {
        public string Text { get; set; }

        public Icon Icon { get; set; }

        public ActiveIcon(string text, Icon icon)
        {
            Text = text;
            Icon = icon;
        }
    }

    /// <summary>
    /// Вызов методов хоста и других плагинов
    /// </summary>
    public class ActionDelegate
    {
        public delegate object CallPluginMethodHandler(string pluginName, CrPlugin.OpenMethod method, Dictionary<string, object> parameters);

        public event CallPluginMethodHandler CallPluginMethod;

        /// <summary>
        /// Returns null when no handler is subscribed. With several handlers, only the last one's
        /// return value comes back.
        /// </summary>
        public object OnCallPluginMethod(string pluginName, CrPlugin.OpenMethod method, Dictionary<string, object> parameters)
            => CallPluginMethod?.Invoke(pluginName, method, parameters);
    }

    /// <summary>
    /// Плагин, опубликованный в каталоге LDAP
    /// </summary>
    public class LdapPlugin
    {
        public string Cn { get; set; }

        public string Version { get; set; }

        public string EntryDn { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// For example: "Name 1.0 (cn=Name,o=Org), enabled: True".
        /// </summary>
        public override string ToString() => $"{Cn} {Version} ({EntryDn}), enabled: {Enabled}";
    }
}
