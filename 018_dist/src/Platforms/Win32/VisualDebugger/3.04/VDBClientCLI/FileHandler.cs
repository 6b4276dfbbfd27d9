using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Havok.Vdb
{
	#region FileHandler

	/// <summary>
	/// Emitted when a file is received from the application, on playback.
	/// </summary>
	/// FileHandler.FileCmdReceived, ConnectionInfo.FileCmdReceived
	public sealed class FileCmdReceivedArgs
	{
		public int ProcessId { get { return _ProcessId; } }
		internal int _ProcessId;

		public string TypeName { get { return _TypeName; } }
		internal string _TypeName;

		/// <summary>
		/// The stored list is returned as is, and every listener receives the same instance.
		/// </summary>
		public IList<string> Extensions { get { return _Extensions; } }
		internal IList<string> _Extensions;


		/// <summary>
		/// One Stream instance is passed to every listener. Reading it moves its position for the
		/// listeners that run after.
		/// </summary>
		public Stream MemoryStream
		{
			get { return _MemoryStream; }
		}
		internal Stream _MemoryStream;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.FileRequestEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.FileHandler.FileCmdReceived"/>
	public class FileCmdReceivedEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event FileCmdReceivedEventHandler Event
		{
			add { m_delegate = (FileCmdReceivedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (FileCmdReceivedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(FileHandler handler, FileCmdReceivedArgs args)
#pragma warning restore 108,114
		{
			if (m_delegate != null)
			{
				// Listeners run synchronously on the caller's thread, in the order they
				// subscribed.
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
		FileCmdReceivedEventHandler m_delegate;
	}

	/// <summary>
	/// A handler to dispatch command received events for files sent by the application.
	/// </summary>
	public sealed class FileHandler : IDisposable
	{
		/// <summary>
		/// Emitted when a file is received from the application.
		/// </summary> 
		public readonly FileCmdReceivedEventSource FileCmdReceived;


		internal void OnFileCmdReceived(FileCmdReceivedArgs args)
		{
			FileCmdReceived.raise_Event(this, args);
		}

		internal unsafe FileHandler(hkVdbClient* client)
		{
			FileCmdReceived = new FileCmdReceivedEventSource();

			// Unlike the frame-based handlers, this native handler comes from the client's
			// timeline handler.
			m_fileHandler = client->m_timelineHandler->getFileHandler();

			NativePerformanceTelemetry.Mark(NativePerformanceTelemetry.CreateMarkType());

			// The size passed to hkMemSmallBlockFree must equal this sizeof.
			FileHandlerSignaler* signaler = (FileHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(FileHandlerSignaler));
			if (signaler != null)
			{
				// On a throwing signaler constructor the block is freed before rethrowing, so no
				// native reference has been taken yet.
				try
				{
					*signaler = new FileHandlerSignaler(this, client);
				}
				catch
				{
					NativeCalls.hkMemSmallBlockFree(signaler, sizeof(FileHandlerSignaler));
					throw;
				}
			}
			m_signaler = signaler;

			// This is balanced by exactly one removeReference in Dispose, guarded by the null
			// check there.
			m_fileHandler->addReference();
		}

		~FileHandler()
		{
			Dispose(false);
		}

		/// <exclude/>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe void Dispose(Boolean disposing)
		{
			// A null handler marks the object as disposed, so a second Dispose or a later
			// finalizer returns here.
			if (m_fileHandler == null)
			{
				return;
			}
			if (disposing)
			{
				m_fileHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(FileHandlerSignaler));
			}
			else
			{
				m_fileHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(FileHandlerSignaler));
			}
			// Nulling both pointers is what makes the guard above stop a double release.
			m_fileHandler = null;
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
		unsafe FileHandlerSignaler* m_signaler;
		/// <exclude/>
		unsafe hkVdbFileHandler* m_fileHandler;
	}

	#endregion
}
