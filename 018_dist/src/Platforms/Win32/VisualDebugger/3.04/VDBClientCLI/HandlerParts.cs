using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Havok.Vdb
{
	public sealed partial class ProcessHandler
	{
		internal unsafe ProcessHandler(hkVdbClient* client, ObjectHandler cliObjectHandler)
		{
			ProcessRegistered = new ProcessRegisteredEventSource();
			ProcessUpdated = new ProcessUpdatedEventSource();
			ProcessSelectionChanged = new ProcessSelectionChangedEventSource();
			CategoryRegistered = new CategoryRegisteredEventSource();

			m_processHandler = client->m_processHandler;
			m_tweaker = null;
			m_cliObjectHandler = cliObjectHandler;
			m_cliObjectHandler.OnCanTweakObjectsChanged += OnCanTweakObjectsChanged;

			ProcessHandlerSignaler* signaler = (ProcessHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(ProcessHandlerSignaler));
			*signaler = new ProcessHandlerSignaler(this, client);
			m_signaler = signaler;
		}
	}

	public sealed partial class SetupHandler
	{
		internal unsafe SetupHandler(hkVdbClient* client, ObjectHandler cliObjectHandler)
		{
			SetupInfoUpdated = new SetupInfoUpdatedEventSource();
			ServerSettingsUpdated = new ServerSettingsUpdatedEventSource();

			m_setupHandler = client->m_setupHandler;
			m_tweaker = null;
			m_cliObjectHandler = cliObjectHandler;
			m_cliObjectHandler.OnCanTweakObjectsChanged += OnCanTweakObjectsChanged;

			SetupHandlerSignaler* signaler = (SetupHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(SetupHandlerSignaler));
			*signaler = new SetupHandlerSignaler(this, client);
			m_signaler = signaler;
		}

		internal unsafe void OnCanTweakObjectsChanged(ObjectHandler sender, Boolean canTweakObjects)
		{
			SetupHandlerSignaler* csignaler = m_signaler;
			if (csignaler != null)
			{
				m_signaler->callAvailableTweakerCallback();
			}
		}
	}

	public sealed partial class PlaybackHandler
	{
		/// <summary>
		/// The frame the client shows; setting it requests that frame from the native playback handler.
		/// </summary>
		public unsafe Int64 CurrentFrame
		{
			get { return m_playbackHandler->getCurrentFrame(); }
			set { m_playbackHandler->setCurrentFrame(value); }
		}
	}

	public sealed partial class TextHandler
	{
		internal void OnApplicationExit(object sender, ExitEventArgs e)
		{
			Dispose();
		}
	}
}
