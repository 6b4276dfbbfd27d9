using System;
using System.Windows;

namespace Havok.Vdb
{
	public sealed partial class SetupHandler
	{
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
