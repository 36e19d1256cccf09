/*
 * Appends text lines to a log file, and each write method catches its own errors and reports them
 * on the console. GLogger lazily builds one shared instance whose file, under the roaming
 * application-data folder, is named after the active drawing. The first call therefore needs an
 * open document, and later calls reuse that file even when another drawing is active.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace FenteRix
{
	public class Logger
	{
		private readonly string logFilePath;
		private static Logger mLogger;

		public Logger(string logFilePath)
		{
			this.logFilePath = logFilePath;
		}

		public void LogInformation(string format, params object[] args)
		{
			Log("INFO", format, args);
		}

		/// <summary>
		/// Unlike the format overload, this writes the text as given with an INFO: prefix and no
		/// timestamp, so braces in data are not read as placeholders.
		/// </summary>
		public void LogInformation(string data)
		{
			try
			{
				System.IO.File.AppendAllText(logFilePath, "INFO:  " + data + Environment.NewLine);
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Failed to log: {ex.Message}");
			}
		}

		public void LogData(string format, params object[] args)
		{
			Log("Data", format, args);
		}

		public void LogError(string format, params object[] args)
		{
			Log("ERROR", format, args);
		}

		public void LogError(string data)
		{
			try
			{
				System.IO.File.AppendAllText(logFilePath, "ERROR:  " + data + Environment.NewLine);
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Failed to log: {ex.Message}");
			}
		}

		private void Log(string logLevel, string format, params object[] args)
		{
			try
			{
				// Example: level ERROR, format "x={0}" and args [5] give "<timestamp> [ERROR]
				// x=5"; a bad format throws here and is caught below.
				string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{logLevel}] {string.Format(format, args)}";
				System.IO.File.AppendAllText(logFilePath, logMessage + Environment.NewLine);
			}
			catch (Exception ex)
			{
				// Handle logging failure by writing to the console
				Console.WriteLine($"Failed to log: {ex.Message}");
			}
		}
	

		public static Logger GLogger
		{
			get
			{
				if (mLogger == null)
				{
					// Get the current document name without the file extension
					var docName = Path.GetFileNameWithoutExtension(Application.DocumentManager.MdiActiveDocument.Name);

					// Get the path to AppData\Roaming
					var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					var logFolderPath = Path.Combine(appDataPath, "SolidRevive", "Log");

					// Ensure the directory exists
					Directory.CreateDirectory(logFolderPath);

					// Create the log file path using the document name
					var logFilePath = Path.Combine(logFolderPath, $"{docName} log.txt");

					// Initialize the Logger with the new log file path
					mLogger = new Logger(logFilePath);
				}
				return mLogger;
			}
		}

	}
}
