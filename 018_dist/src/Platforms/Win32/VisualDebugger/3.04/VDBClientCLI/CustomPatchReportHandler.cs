using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Havok.Vdb
{
	/// <summary>
	/// Emitted when a CustomPatchReport command is received. This command occurs when the application want to report to the debugger information about custom patches.
	/// </summary>
	/// <seealso cref="Havok.Vdb.CustomPatchReportHandler.CustomPatchReportCmdReceived"/>
	public sealed class CustomPatchReportCmdReceivedArgs
	{
		/// <summary>
		/// Predefined functions for parsing common data types in the value.
		/// </summary>
		/// <seealso cref="Havok.Vdb.CommandValueTypes"/>
		/// <seealso cref="Havok.Vdb.CommandValueType"/>
		public CommandValueType ValueType
		{
			// The value type describes how the command's value should be parsed.
			get { return _ValueType; }
		}
		internal CommandValueType _ValueType;

		/// <summary>
		/// The getter hands out the stored array itself, not a copy, so a listener that changes an
		/// element changes it for every later listener.
		/// </summary>
		public PatchInfo[] PatchInfos
		{
			get { return _PatchInfos; }
		}
		internal PatchInfo[] _PatchInfos;

		public ExecutedPathInfo[] ExecutedPathInfos
		{
			get { return _ExecutedPathInfos; }
		}
		internal ExecutedPathInfo[] _ExecutedPathInfos;

		public class PatchedFileInfo
		{
			public UInt64 Address;
			public String File;
		}

		public class PatchInfo
		{
			public UInt64 Address;
			public String Identifier;
			public String Description;
			public String[] Tags
			{
				get { return _Tags; }
			}
			internal String[] _Tags;
			public PatchedFileInfo[] PatchedFileInfos
			{
				get { return _PatchedFileInfos; }
			}
			internal PatchedFileInfo[] _PatchedFileInfos;
		}

		public class ExecutedPathInfo
		{
			public UInt64 PatchedFileInfoAddress;
			public Int32 Line;
			public String Function;
		}
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.CustomPatchReportCmdReceivedEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.CustomPatchReportCmdReceivedEvent"/>
	/// <seealso cref="Havok.Vdb.CustomPatchReportHandler.CustomPatchReportCmdReceived"/>
	public class CustomPatchReportCmdReceivedEventSource
	{
		/// <summary>
		/// Adds or removes an event listener to this event source.
		/// </summary>
		/// <seealso cref="Havok.Vdb.CustomPatchReportCmdReceivedEvent"/>
		public event CustomPatchReportCmdReceivedEventHandler Event
		{
			// Delegate.Combine with a null current delegate returns the added one, so the first
			// listener needs no special case. Adding the same handler twice makes it run twice.
			add { m_delegate = (CustomPatchReportCmdReceivedEventHandler)Delegate.Combine(m_delegate, value); }
			// Delegate.Remove drops the last matching entry. Removing the final listener leaves
			// m_delegate null, which raise_Event and HasListeners both depend on.
			remove { m_delegate = (CustomPatchReportCmdReceivedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(CustomPatchReportHandler handler, CustomPatchReportCmdReceivedArgs args)
#pragma warning restore 108,114
		{
			// With no listeners the delegate is null, and invoking it would throw. Listeners run
			// synchronously in subscription order, and an exception from one skips the rest and
			// propagates to the caller.
			if (m_delegate != null)
			{
				m_delegate(handler, args);
			}
		}

		/// <summary>
		/// Check if there are any listeners to this event. Can be used to avoid collecting event arguments.
		/// </summary>
		public Boolean HasListeners
		{
			get { return (m_delegate != null); }
		}

		/// <exclude/>
		CustomPatchReportCmdReceivedEventHandler m_delegate;
	}

	/// <summary>
	/// A handler to dispatch command received events for the CustomPatchReport command.
	/// </summary>
	/// <seealso cref="Havok.Vdb.CustomPatchReportCmdReceivedEventArgs"/>
	/// <seealso cref="Havok.Vdb.FrameHandler.CustomPatchReport"/>
	/// <seealso cref="Havok.Vdb.ConnectionInfo.CustomPatchReport"/>
	/// <seealso cref="Havok.Vdb.CustomPatchReportCmdReceivedEvent"/>
	public sealed class CustomPatchReportHandler : IDisposable
	{
		/// <summary>
		/// Emitted when a CustomPatchReport command is received.
		/// </summary>
		public readonly CustomPatchReportCmdReceivedEventSource CustomPatchReportCmdReceived;


		internal void processCustomPatchReportCmd(CustomPatchReportCmdReceivedArgs args)
		{
			CustomPatchReportCmdReceived.raise_Event(this, args);
		}

		internal unsafe CustomPatchReportHandler(hkVdbClient* client)
		{
			CustomPatchReportCmdReceived = new CustomPatchReportCmdReceivedEventSource();

			// The native handler comes from the client's frame handler. Its reference is taken
			// only at the end, after the signaler exists.
			m_customPatchReportHandler = client->m_frameHandler->getCustomPatchReportHandler();

			NativePerformanceTelemetry.Mark(NativePerformanceTelemetry.CreateMarkType());

			// The signaler lives in native small-block memory. The size given to
			// hkMemSmallBlockFree must be the same sizeof used here.
			CustomPatchReportHandlerSignaler* customPatchReportHandlerSignaler = (CustomPatchReportHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(CustomPatchReportHandlerSignaler));
			// If allocation returns null, construction still completes and m_signaler stays null.
			if (customPatchReportHandlerSignaler != null)
			{
				// If the signaler constructor throws, the block is freed and the exception
				// rethrown, so a failed construction holds no native reference and leaks no
				// memory.
				try
				{
					*customPatchReportHandlerSignaler = new CustomPatchReportHandlerSignaler(this, client);
				}
				catch
				{
					NativeCalls.hkMemSmallBlockFree(customPatchReportHandlerSignaler, sizeof(CustomPatchReportHandlerSignaler));
					throw;
				}
			}
			m_signaler = customPatchReportHandlerSignaler;
			// This reference is balanced by the single removeReference in Dispose.
			m_customPatchReportHandler->addReference();
		}

		~CustomPatchReportHandler()
		{
			// The finalizer runs only when Dispose() was not called, because Dispose suppresses
			// finalization.
			Dispose(false);
		}

		/// <exclude/>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe void Dispose(Boolean disposing)
		{
			// A null handler means this object is already disposed. That makes repeated Dispose
			// calls, and the finalizer after Dispose, do nothing.
			if (m_customPatchReportHandler == null)
			{
				return;
			}
			// Both paths release only native resources and touch no managed objects, so the
			// finalizer path can do the same work as an explicit Dispose.
			if (disposing)
			{
				m_customPatchReportHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(CustomPatchReportHandlerSignaler));
			}
			else
			{
				m_customPatchReportHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(CustomPatchReportHandlerSignaler));
			}
			// Clearing both pointers after release keeps a later call from freeing or
			// dereferencing them twice.
			m_customPatchReportHandler = null;
			m_signaler = null;
		}

		/// <summary>
		/// Free resources
		/// </summary>
		/// <see cref="System.IDisposable.Dispose"/>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <exclude/> 
		unsafe CustomPatchReportHandlerSignaler* m_signaler;
		/// <exclude/> 
		unsafe hkVdbCustomPatchReportHandler* m_customPatchReportHandler;
	}
}
