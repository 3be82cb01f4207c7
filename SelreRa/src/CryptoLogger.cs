using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace SelreRa
{
    public static class CryptoLogger
    {
        internal static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));
		/// <summary>
		/// Инициализация логирования
		/// </summary>
		public static void InitLog()
		{
			// Writes to a Logs folder beside the executable. Removing appenders first keeps
			// repeated calls from stacking file appenders on this logger.
			string fileName = Path.Combine(Application.StartupPath, "Logs", "CryptoCore.log");
			((Logger)Log.Logger).RemoveAllAppenders();
			((Logger)Log.Logger).Level = Level.Warn;
			((Logger)Log.Logger).AddAppender(CreateFileAppender(typeof(CryptoLogger).Name, fileName));
			BasicConfigurator.Configure(CreateFileAppender(typeof(CryptoLogger).Name, fileName));
			Log.Info("Инициализация логирования криптографических операций");
		}
		/// <summary>
		/// Создание файлового аппендера для логирования
		/// </summary>
		private static IAppender CreateFileAppender(string name, string fileName)
		{
			// Rolls by size at 1000KB and keeps two backups, so there are at most three files.
			var appender = new RollingFileAppender
			{
				Name = name,
				File = fileName,
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Size,
				MaximumFileSize = "1000KB",
				MaxSizeRollBackups = 2,
				StaticLogFileName = true,
				Encoding = Encoding.UTF8
			};
			var layout = new PatternLayout
			{
				ConversionPattern = "%d [%t] %-5p %c - %m%n"
			};
			layout.ActivateOptions();

			appender.Layout = layout;
			appender.ActivateOptions();
			return appender;
		}
		/// <summary>
		/// Установка уровня отладки
		/// </summary>
		public static void SetLevel(string levelName)
		{
			var hierarchy = (Logger)Log.Logger;
			// The name is upper-cased before lookup, so "debug" selects DEBUG. A null levelName
			// throws.
			hierarchy.Level = hierarchy.Hierarchy.LevelMap[levelName.ToUpper()];
		}

    }
}
