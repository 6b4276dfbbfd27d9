using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Havok.Vdb
{
	#region Eventsources

	/// <summary>
	/// Emitted when a SetupInfoUpdated command is received
	/// </summary>
	/// Havok.Vdb.SetupHandler.SetupInfoUpdated
	public sealed class SetupInfoUpdatedEventArgs
	{
		/// <summary>
		/// The setup information of the Client.
		/// </summary>
		public SetupInfo ClientInfo
		{
			get { return _ClientInfo; }
		}
		internal SetupInfo _ClientInfo;

		/// <summary>
		/// The setup information of the server.
		/// </summary>
		public SetupInfo ServerInfo
		{
			get { return _ServerInfo; }
		}
		internal SetupInfo _ServerInfo;


		/// <summary>
		/// The reported capabilities.
		/// </summary>
		public Capabilities Capabilities { get { return _Capabilities; } }
		/// <summary>
		/// This stays Unknown unless capabilities were reported, so listeners must treat Unknown as
		/// a possible value.
		/// </summary>
		internal Capabilities _Capabilities = Capabilities.Unknown;

	}

	/// <summary>
	/// Emitted when the server reports a change in its settings.
	/// </summary>
	public sealed class ServerSettingsUpdatedEventArgs
	{
		/// <summary>
		/// The server settings.
		/// </summary>
		public Object Settings { get { return _Settings; } }
		/// <summary>
		/// Settings is typed as Object. Listeners cast it to the type they expect.
		/// </summary>
		internal Object _Settings;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.SetupInfoUpdatedEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.SetupInfoUpdatedEvent"/>
	/// <seealso cref="Havok.Vdb.SetupHandler.SetupInfoUpdated"/>
	public class SetupInfoUpdatedEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event SetupInfoUpdatedEventHandler Event
		{
			// The first Combine on a null delegate returns the handler itself. The last Remove
			// returns null again.
			add { m_delegate = (SetupInfoUpdatedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (SetupInfoUpdatedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(SetupHandler handler, SetupInfoUpdatedEventArgs args)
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
		SetupInfoUpdatedEventHandler m_delegate;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.ServerConfigChangedEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.ServerConfigChangedEvent"/>
	/// <seealso cref="Havok.Vdb.SetupHandler.ServerSettingsUpdated"/>
	public class ServerSettingsUpdatedEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event ServerSettingsUpdatedEventHandler Event
		{
			add { m_delegate = (ServerSettingsUpdatedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (ServerSettingsUpdatedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(SetupHandler handler, ServerSettingsUpdatedEventArgs args)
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
		ServerSettingsUpdatedEventHandler m_delegate;
	}


	#endregion


	/// <summary>
	/// This handler dispatches setup events.
	/// </summary>
	/// <seealso cref="Havok.Vdb.SetupInfoUpdatedEvent"/>
	/// <seealso cref="Havok.Vdb.ConfigServerEvent"/>
	public sealed partial class SetupHandler : IDisposable
	{
		/// <summary>
		/// Emitted when the setup information is updated.
		/// </summary>
		/// <remarks>
		/// The setup handler is used as a bridge between you and the Client Setup experience. Using a Setup handler you can query the current Setup state, or request a command that normally
		/// requires user interaction.
		/// </remarks>
		public readonly SetupInfoUpdatedEventSource SetupInfoUpdated;
		/// <summary>
		/// Emitted when the server reports a change in its settings.
		/// </summary>
		public readonly ServerSettingsUpdatedEventSource ServerSettingsUpdated;


		/// <summary>
		/// This is null until setup information has been stored, and SetupInfo returns that null as
		/// is.
		/// </summary>
		internal SetupInfoUpdatedEventArgs m_setupInfo;


		internal void OnSetupInfoUpdated(SetupInfoUpdatedEventArgs args)
		{
			SetupInfoUpdated.raise_Event(this, args);
		}

		internal void OnServerSettingsUpdated(ServerSettingsUpdatedEventArgs args)
		{
			ServerSettingsUpdated.raise_Event(this, args);
		}


		/// <summary>
		/// The most recent setup information.
		/// </summary>
		public SetupInfoUpdatedEventArgs SetupInfo
		{
			// This returns the same args instance that may also have been passed to listeners. It
			// is not a copy.
			get { return m_setupInfo; }
		}


		~SetupHandler()
		{
			Dispose(false);
		}

		/// <exclude/>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe void Dispose(Boolean disposing)
		{
			// Both paths unsubscribe first, then dispose the signaler, so no callback arrives
			// through a disposed signaler.
			if (disposing)
			{
				// Leaving this subscription in place would keep this handler reachable from the
				// object handler after disposal.
				m_cliObjectHandler.OnCanTweakObjectsChanged -= OnCanTweakObjectsChanged;
				m_signaler->Dispose();
			}
			else
			{
				m_cliObjectHandler.OnCanTweakObjectsChanged -= OnCanTweakObjectsChanged;
				m_signaler->Dispose();
			}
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
		ObjectHandler m_cliObjectHandler;
		/// <exclude/>
		unsafe NativeServerSettingsTweaker* m_tweaker;
		/// <exclude/>
		unsafe SetupHandlerSignaler* m_signaler;
		/// <exclude/>
		unsafe hkVdbSetupHandler* m_setupHandler;
	}
}
