using System;
using System.Text;
using System.Reflection;

namespace Shared.Tools.AppError
{
	/// <summary>
	/// What is known about an exception and the program it happened in. Kept in plain fields and
	/// arrays so that the SoapFormatter can serialize it.
	/// </summary>
	[Serializable]
	public class ExceptionInfo
	{
		/// <summary>
		/// Type, message and stack trace of one exception of the chain.
		/// </summary>
		[Serializable]
		public class ExceptionEntry
		{
			public string Type;
			public string Message;
			public string StackTrace;
		}

		private DateTime time;
		private string application;
		private string version;
		private string os;
		private ExceptionEntry[] exceptions;

		/// <summary>
		/// Takes the exception and its inner exceptions, outermost first.
		/// </summary>
		public ExceptionInfo(Exception exception)
		{
			this.time = DateTime.Now;
			Assembly assembly = Assembly.GetEntryAssembly();
			AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
			this.application = product != null ? product.Product : assembly.GetName().Name;
			this.version = assembly.GetName().Version.ToString();
			this.os = Environment.OSVersion.ToString() + ", CLR " + Environment.Version.ToString();

			int count = 0;
			for (Exception e = exception; e != null; e = e.InnerException) count++;
			this.exceptions = new ExceptionEntry[count];
			int i = 0;
			for (Exception e = exception; e != null; e = e.InnerException)
			{
				ExceptionEntry entry = new ExceptionEntry();
				entry.Type = e.GetType().FullName;
				entry.Message = e.Message;
				entry.StackTrace = e.StackTrace;
				this.exceptions[i++] = entry;
			}
		}

		public DateTime Time
		{
			get { return this.time; }
		}

		public string Application
		{
			get { return this.application; }
		}

		public string Version
		{
			get { return this.version; }
		}

		public string OS
		{
			get { return this.os; }
		}

		/// <summary>
		/// The exception first, then its inner exceptions.
		/// </summary>
		public ExceptionEntry[] Exceptions
		{
			get { return this.exceptions; }
		}

		/// <summary>
		/// The whole information as text, as shown in the dialog and sent by mail.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Program: " + this.application + " " + this.version);
			sb.AppendLine("Time: " + this.time.ToString("yyyy-MM-dd HH:mm:ss"));
			sb.AppendLine("OS: " + this.os);
			for (int i = 0; i < this.exceptions.Length; i++)
			{
				sb.AppendLine();
				if (i > 0) sb.AppendLine("--- Inner exception ---");
				sb.AppendLine(this.exceptions[i].Type + ": " + this.exceptions[i].Message);
				if (this.exceptions[i].StackTrace != null) sb.AppendLine(this.exceptions[i].StackTrace);
			}
			return sb.ToString();
		}
	}
}
