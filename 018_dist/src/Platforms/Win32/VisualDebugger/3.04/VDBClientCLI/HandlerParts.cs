/*
 * Handler constructors and small members over a native hkVdbClient. ProcessHandler and
 * SetupHandler each create their event sources and take the matching native handler from the
 * client. Each then subscribes to the object handler's OnCanTweakObjectsChanged and builds a
 * signaler in a small heap block; the signaler refers back to the managed handler through a weak
 * reference. PlaybackHandler.CurrentFrame passes reads and writes straight to the native playback
 * handler, and TextHandler disposes itself when the WPF application exits.
 */
using System;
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
			m_cliObjectHandler = cliObjectHandler;
			m_cliObjectHandler.OnCanTweakObjectsChanged += OnCanTweakObjectsChanged;

			m_signaler = (ProcessHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(ProcessHandlerSignaler));
			*m_signaler = new ProcessHandlerSignaler(this, client);
		}
	}

	public sealed partial class SetupHandler
	{
		internal unsafe SetupHandler(hkVdbClient* client, ObjectHandler cliObjectHandler)
		{
			SetupInfoUpdated = new SetupInfoUpdatedEventSource();
			ServerSettingsUpdated = new ServerSettingsUpdatedEventSource();

			m_setupHandler = client->m_setupHandler;
			m_cliObjectHandler = cliObjectHandler;
			// The subscription comes before m_signaler is set; the null check in
			// OnCanTweakObjectsChanged covers an event arriving in between.
			m_cliObjectHandler.OnCanTweakObjectsChanged += OnCanTweakObjectsChanged;

			m_signaler = (SetupHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(SetupHandlerSignaler));
			*m_signaler = new SetupHandlerSignaler(this, client);
		}

		internal unsafe void OnCanTweakObjectsChanged(ObjectHandler sender, Boolean canTweakObjects)
		{
			SetupHandlerSignaler* csignaler = m_signaler;
			if (csignaler != null)
			{
				// Any change in tweak permission makes the signaler re-announce its tweakers; the
				// new flag value itself isn't used here.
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
