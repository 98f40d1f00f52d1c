/*
 * Provides module-load support types. ModuleLoadException reports a failed load, and its subclass
 * also carries the nested exception raised while handling the first one and prints both.
 * ModuleUninitializer is a stack of cleanup handlers that runs them on domain unload or process
 * exit. Handlers are pushed and run under one shared lock, and because a Stack enumerates from the
 * top, the latest-added handler runs first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}
}
namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Format slots: 0 is the type, 1 the message, 2 the primary (inner) exception text, 3 the
		/// nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private Exception nestedException;

		public Exception NestedException
		{
			get
			{
				return nestedException;
			}
			set
			{
				nestedException = value;
			}
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads back the nested exception that GetObjectData stored under the same key; both
			// names must match for it to survive serialization.
			NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		public override string ToString()
		{
			// A missing inner or nested exception, or a null message, becomes an empty string in
			// the report.
			string innerText = ((InnerException == null) ? string.Empty : InnerException.ToString());
			string nestedText = ((NestedException == null) ? string.Empty : NestedException.ToString());
			object[] array = new object[4];
			array[0] = GetType();
			array[1] = Message ?? string.Empty;
			array[2] = innerText ?? string.Empty;
			array[3] = nestedText ?? string.Empty;
			return string.Format(formatString, array);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Stores the nested exception alongside the base fields so the deserialization
			// constructor can restore it.
			info.AddValue("NestedException", NestedException, typeof(Exception));
		}
	}
}
namespace CrtImplementationDetails
{
	internal class ModuleUninitializer : System.Collections.Stack
	{
		/// <summary>
		/// Serializes AddHandler against the unload run across threads.
		/// </summary>
		private static object @lock = new object();

		/// <summary>
		/// Creating the single instance is what subscribes the unload handler.
		/// </summary>
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// lockTaken lets the finally block release the lock only if it was actually
				// acquired.
				Monitor.Enter(@lock, ref lockTaken);
				// The handler is prepared for the constrained region before it is stored.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			// One handler serves both DomainUnload and ProcessExit, so the cleanup runs for
			// whichever event fires.
			EventHandler value = SingletonDomainUnload;
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Top-down enumeration runs the most recently added handler first; the handlers
				// stay on the stack after running.
				System.Collections.IEnumerator enumerator = GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current)(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
}
