using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace Havok.Vdb
{
	/// <summary>
	/// Emitted when a WriteText command is received from the application, during playback.
	/// </summary>
	/// <seealso cref="Havok.Vdb.TextHandler.TextCmdReceived"/>
	public sealed class TextCmdReceivedArgs
	{
		/// <summary>
		/// Index of log entry in the log stream.
		/// </summary>
		public UInt64 Id { get { return _Id; } }
		/// <summary>
		/// Id is an index into the log stream. Ranges of IDs are what a caller requests to stream
		/// historical text.
		/// </summary>
		internal UInt64 _Id;

		/// <summary>
		/// ID of the process that sent this text command.
		/// </summary>
		public Int32 ProcessId{ get { return _ProcessId; } }
		internal Int32 _ProcessId;

		/// <summary>
		/// The category ID that specifying the category this text command belongs to.
		/// </summary>
		public Int32 CategoryId{ get { return _CategoryId; } }
		internal Int32 _CategoryId;

		/// <summary>
		/// IsServerEnabled is passed through unchanged from the received command.
		/// </summary>
		public Boolean IsServerEnabled{ get { return _IsServerEnabled; } }
		internal Boolean _IsServerEnabled;

		public LogLevel Level { get { return _Level; } }
		internal LogLevel _Level;

		/// <summary>
		/// The actual text contained in the command.
		/// </summary>
		public String Text { get { return _Text; } }
		internal String _Text;

		/// <summary>
		/// Level and Source travel with each entry, so listeners can filter without a lookup.
		/// </summary>
		public LogSource Source { get { return _Source; } }
		internal LogSource _Source;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.TextRequestEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.TextHandler.TextCmdReceived"/>
	public class TextCmdReceivedEventSource
	{
		/// <summary>
		/// Adds or removes an event listener to this event source.
		/// </summary>
		public event TextCmdReceivedEventHandler Event
		{
			add { m_delegate = (TextCmdReceivedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (TextCmdReceivedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(TextHandler handler, TextCmdReceivedArgs args)
#pragma warning restore 108,114
		{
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
		TextCmdReceivedEventHandler m_delegate;
	}


	/// <summary>
	/// A handler to dispatch command received events for the WriteText command.
	/// </summary>
	/// <seealso cref="Havok.Vdb.TextCmdReceivedArgs"/>
	public sealed partial class TextHandler : IDisposable
	{
		/// <summary>
		/// Emitted when a WriteText command is received.
		/// </summary>
		/// <remarks>
		/// A text handler is used to request text from the server. During playback, this allows you to access the stored
		/// log text seamlessly. You stream text using the <see cref="TextCmdReceivedArgs.Id"/> property as a bookmark, if you specify a range of
		/// "IDs" you will acquire a stream of log data you can use to access historical values from the server. The
		/// text stream is broken up into blocks and you will receive callbacks when each request finishes.
		/// </remarks>
		public readonly TextCmdReceivedEventSource TextCmdReceived;


		internal void OnTextCmdReceived(TextCmdReceivedArgs args)
		{
			TextCmdReceived.raise_Event(this, args);
		}

		internal unsafe TextHandler(hkVdbClient* client)
		{
			TextCmdReceived = new TextCmdReceivedEventSource();

			// Like the file handler, this native handler comes from the timeline handler, not the
			// frame handler.
			m_textHandler = client->m_timelineHandler->getTextHandler();

			NativePerformanceTelemetry.Mark(NativePerformanceTelemetry.CreateMarkType());

			// The size passed to hkMemSmallBlockFree must equal this sizeof.
			TextHandlerSignaler* signaler = (TextHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(TextHandlerSignaler));
			if (signaler != null)
			{
				// If the signaler constructor throws, the block is freed and no native reference
				// has been taken yet.
				try
				{
					*signaler = new TextHandlerSignaler(this, client);
				}
				catch
				{
					NativeCalls.hkMemSmallBlockFree(signaler, sizeof(TextHandlerSignaler));
					throw;
				}
			}
			m_signaler = signaler;

			// Application.Current is read right after this, so construction needs a WPF
			// Application to exist. The Exit subscription keeps this handler reachable until exit,
			// so the finalizer cannot run before then.
			m_textHandler->addReference();

			// Set up a handler to kill off textHandler when quitting the app.
			Application.Current.Exit += new System.Windows.ExitEventHandler(OnApplicationExit);
		}

		/// <exclude/>
		~TextHandler()
		{
			// This runs only when Dispose() was not called, because Dispose suppresses
			// finalization.
			Dispose(false);
		}

		/// <exclude/>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe void Dispose(Boolean disposing)
		{
			// A null handler marks the object as disposed. A second call, or an exit-time call
			// after Dispose, returns here.
			if (m_textHandler == null)
			{
				return;
			}
			if (disposing)
			{
				m_textHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(TextHandlerSignaler));
			}
			else
			{
				m_textHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(TextHandlerSignaler));
			}
			// Nulling both pointers after release is what lets the guard above stop a double free.
			m_textHandler = null;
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
		unsafe TextHandlerSignaler* m_signaler;
		/// <exclude/>
		unsafe hkVdbTextHandler* m_textHandler;
	}
}
