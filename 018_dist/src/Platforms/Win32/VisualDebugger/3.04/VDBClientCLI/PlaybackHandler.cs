using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
	/// <summary>
	/// Common frame rate values you may send to <see cref="Havok.Vdb.PlaybackController.SetFramerate"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.PlaybackController.SetFramerate"/>
	public sealed class PlaybackFrameRates
	{
		/// <summary>
		/// Sets the Client to try to play back frames at the rate at which they were originally captured.
		/// </summary>
		public const Double ServerFrameRate		= 0;
		/// <summary>
		/// Sets the Client to try to play back at 20 frames per second.
		/// </summary>
		public const Double TwentyFps			= 20;
		/// <summary>
		/// Sets the Client to try to play back at 30 frames per second.
		/// </summary>
		public const Double ThirtyFps			= 30;
		/// <summary>
		/// Sets the Client to try to play back at 60 frames per second.
		/// </summary>
		public const Double SixtyFps			= 60;
		/// <summary>
		/// Sets the Client to try to play back at 40 Hz (40 simulation steps per second).
		/// </summary>
		public const Double FortyHertz			= 40;
		/// <summary>
		/// Sets the Client to try to play back at 60 Hz (60 simulation steps per second).
		/// </summary>
		public const Double SixtyHertz			= 60;
		/// <summary>
		/// Sets the Client to try to play back at 120 Hz (120 simulation steps per second).
		/// </summary>
		public const Double OneTwentyHertz		= 120;

		/// <summary>
		/// Sets the Client to try to play back 50 mpf (50 modules per frame).
		/// </summary>
		public const Double FiftyMpf			= 50;
		/// <summary>
		/// Sets the Client to try to play back 30 mpf (30 modules per frame).
		/// </summary>
		public const Double ThirtyMpf			= 30;
		/// <summary>
		/// Sets the Client to try to play back 15 mpf (15 modules per frame).
		/// </summary>
		public const Double FifteenMpf			= 15;
	}

	/// <summary>
	/// Emitted whenever playback information is updated by the user.
	/// </summary>
	/// <seealso cref="Havok.Vdb.PlaybackHandler.PlaybackInfoUpdated"/>
	public sealed class PlaybackInfoUpdatedArgs
	{
		/// <summary>
		/// The fields come in Previous/Target pairs so a listener can tell what this update
		/// changed.
		/// </summary>
		internal PlaybackState _PreviousState;
		internal PlaybackState _TargetState;
		internal PlaybackDirection _PreviousDirection;
		internal PlaybackDirection _TargetDirection;
		internal PlaybackFlags _PreviousFlags;
		internal PlaybackFlags _TargetFlags;
		internal Int64 _PreviousFrame;
		internal Int64 _TargetFrame;
		internal Boolean _FrameEnded;

		/// <summary>
	    /// The playback state prior to the update.
		/// </summary>
		public PlaybackState PreviousState
		{
			get { return _PreviousState; }
		}

		/// <summary>
		/// The new requested playback state.
		/// </summary>
		/// <remarks>
		/// It may not be equal to the one requested, as the client may block the requested state. For example if the user tries to play backward when no recording is present.
		/// </remarks>
		public PlaybackState TargetState
		{
			get { return _TargetState; }
		}

		/// <summary>
		/// The playback direction prior to the update.
		/// </summary>
		public PlaybackDirection PreviousDirection
		{
			get { return _PreviousDirection; }
		}

		/// <summary>
		/// The new requested playback direction.
		/// </summary>
		/// <remarks>
		/// It may not be equal to the one requested, as the client may block the requested direction according to the current state. For example to prevent the user from playing
		/// backward at the same time as playing forward.
		/// </remarks>
		public PlaybackDirection TargetDirection
		{
			get { return _TargetDirection; }
		}

		/// <summary>
		/// The playback flags prior to the update.
		/// </summary>
		public PlaybackFlags PreviousFlags
		{
			get { return _PreviousFlags; }
		}

		/// <summary>
		/// The new requested playback flags.
		/// </summary>
		public PlaybackFlags TargetFlags
		{
			get { return _TargetFlags; }
		}

		/// <summary>
		/// The requested frame for playback prior to the update.
		/// </summary>
		/// <seealso cref="Havok.Vdb.PlaybackController.FrameNumber" />
		public Int64 PreviousFrame
		{
			get { return _PreviousFrame; }
		}

		/// <summary>
		/// The new requested frame for playback.
		/// </summary>
		/// <remarks>
		/// It may not be equal to the one requested, as the client may block the requested frame according to the current state. For example to prevent the user from playing outside recording
		/// bounderies. You can use <see cref="Havok.Vdb.PlaybackController.OnFrameRequestChanged"/> and <see cref="Havok.Vdb.PlaybackController.OnPlaybackStateChanged"/> to react to such changes.
		/// </remarks>
		public Int64 TargetFrame
		{
			get { return _TargetFrame; }
		}

		/// <summary>
		/// Specify if the specified flas was previously unset and is now set.
		/// </summary>
		/// <param name="flag">The flag to test.</param>
		public Boolean FlagWasSet(PlaybackFlags flag)
		{
			// Example with flag 0b0010: previous 0b0101 and target 0b0111 gives true. For a
			// multi-bit mask this means no bit was set before and at least one bit is set now.
			return (((_PreviousFlags & flag) == 0) && ((_TargetFlags & flag) != 0));
		}

		/// <summary>
		/// Specify if the specified flas was previously set and is now unset.
		/// </summary>
		/// <param name="flag">The flag to test.</param>
		public Boolean FlagWasCleared(PlaybackFlags flag)
		{
			// This is the mirror of FlagWasSet. For a multi-bit mask it means at least one bit was
			// set before and none is set now.
			return (((_PreviousFlags & flag) != 0) && ((_TargetFlags & flag) == 0));
		}

		/// <summary>
		/// Specify if the specified flag value changed.
		/// </summary>
		/// <param name="flag">The flag to test.</param>
		public Boolean FlagChanged(PlaybackFlags flag)
		{
			// With a multi-bit mask this can be true when neither FlagWasSet nor FlagWasCleared
			// is. Example: flag 0b0011, previous 0b0001, target 0b0010.
			return ((_PreviousFlags & flag) != (_TargetFlags & flag));
		}
	}

	/// <summary>
	/// Emitted when user request VDB data from the server.
	/// </summary>
	/// <seealso cref="Havok.Vdb.PlaybackController.Save"/>
	public sealed class PlaybackSaveArgs
	{
		/// <summary>
		/// The source connection.
		/// </summary>
		public ConnectionInfo Connection { get { return _Connection; } }
		internal ConnectionInfo _Connection;

		public PlaybackSaveAction Action { get { return _Action; } }
		internal PlaybackSaveAction _Action;

		/// <summary>
		/// The first frame (inclusive) from which to retrieve VDB data.
		/// </summary>
		public Int64 StartFrame { get { return _StartFrame; } }
		/// <summary>
		/// The range is inclusive at both ends, so StartFrame 10 and EndFrame 12 cover three frames
		/// (EndFrame - StartFrame + 1).
		/// </summary>
		internal Int64 _StartFrame;

		/// <summary>
		/// The last frame (inclusive) to which VDB data should be retrieved.
		/// </summary>
		public Int64 EndFrame { get { return _EndFrame; } }
		internal Int64 _EndFrame;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.PlaybackInfoUpdatedEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.PlaybackHandler.PlaybackInfoUpdated"/>
	public class PlaybackInfoUpdatedEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event PlaybackInfoUpdatedEventHandler Event
		{
			add { m_delegate = (PlaybackInfoUpdatedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (PlaybackInfoUpdatedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(PlaybackHandler handler, PlaybackInfoUpdatedArgs args)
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
		PlaybackInfoUpdatedEventHandler m_delegate;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.PlaybackSaveEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.PlaybackHandler.PlaybackSave"/>
	public class PlaybackSaveEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event PlaybackSaveEventHandler Event
		{
			add { m_delegate = (PlaybackSaveEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (PlaybackSaveEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(PlaybackHandler handler, PlaybackSaveArgs args)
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
		PlaybackSaveEventHandler m_delegate;
	}

	/// <summary>
	/// A handler to dispatch playback events.
	/// </summary>
	/// <remarks>
	/// Playback events are updates of the current Client playback state, due to user action. Playback events are also used to control the current frame.
	/// </remarks>
	/// <seealso cref="Havok.Vdb.PlaybackInfoUpdatedEvent"/>
	/// <seealso cref="Havok.Vdb.PlaybackSaveRequestEvent"/>
	public sealed partial class PlaybackHandler : IDisposable
	{
		/// <summary>
		/// Emitted whenever playback information is updated by the user.
		/// </summary>
		/// <remarks>
		/// This event is tied to the host playback daemon. Be aware that the host playback daemon may not send an update if the
		/// newly requested playback state is not compatible with internal playback requirements.
		/// </remarks>
		public readonly PlaybackInfoUpdatedEventSource PlaybackInfoUpdated;

		/// <summary>
		/// Emitted when user request VDB data from the server.
		/// </summary>
		public readonly PlaybackSaveEventSource PlaybackSave;


		internal void OnPlaybackInfoUpdated(PlaybackInfoUpdatedArgs args)
		{
			PlaybackInfoUpdated.raise_Event(this, args);
		}

		internal void OnPlaybackSave(PlaybackSaveArgs args)
		{
			PlaybackSave.raise_Event(this, args);
		}

		/// <summary>
		/// Check whether a server frame is fully available on this computer, or just partially.
		/// </summary>
		/// <param name="frame">The server frame.</param>
		/// <returns>
		/// If the frame wasn't retrieved at all, it returns true since there is nothing to draw.
		/// </returns>
		public unsafe Boolean IsPartial(Int64 frame)
		{
			// A null result means the frame is not held locally.
			hkVdbFrame* vdbFrame = m_client->m_frameHandler->getFrame(frame);
			if (vdbFrame != null)
			{
				// Only an m_missingData of exactly zero counts as complete. Any other value
				// reports the frame as partial.
				Boolean isComplete = vdbFrame->m_missingData == 0;
				return !isComplete;
			}
			else
			{
				// A frame that was never retrieved reports as partial, not complete.
				return true;
			}
		}

		/// <summary>
		/// Disable expensive updates to views during playback. In certain circumstances when playing back a session, the Client's view update operations can become excessively expensive, causing an output bottleneck for the playback loop.
		/// </summary>
		/// <remarks>
		/// The suspension of off-screen view updates occurs until <see cref="Havok.Vdb.PlaybackHandler.ResumeNormalFrameUpdates"/> is called.
		/// </remarks>
		/// <seealso cref="Havok.Vdb.PlaybackHandler.ResumeNormalFrameUpdates"/>
		public void SuspendExpensiveFrameUpdates()
		{
			// This only sets a flag. It takes effect wherever frame updates consult
			// m_expensiveFrameUpdateSuspended.
			m_expensiveFrameUpdateSuspended = true;
		}

		/// <summary>
		/// Enable updates to off-screen views during playback.
		/// </summary>
		/// <seealso cref="Havok.Vdb.PlaybackHandler.SuspendExpensiveFrameUpdates"/>
		public void ResumeNormalFrameUpdates()
		{
			// The flag is cleared before the frame update below, so that update is not itself
			// suppressed.
			m_expensiveFrameUpdateSuspended = false;
			// This depends on the CurrentFrame setter acting even when the value is unchanged.
			// Only that lets views skipped during suspension catch up.
			CurrentFrame = CurrentFrame; // force global frame update
		}



		internal unsafe PlaybackHandler(hkVdbClient* client)
		{
			PlaybackInfoUpdated = new PlaybackInfoUpdatedEventSource();
			PlaybackSave = new PlaybackSaveEventSource();

			// Unlike the other handlers, this one keeps the client pointer, because IsPartial
			// reads frames through it. It also takes its own reference on the client.
			m_client = client;
			m_playbackHandler = client->m_playbackHandler;
			m_expensiveFrameUpdateSuspended = false;

			NativePerformanceTelemetry.Mark(NativePerformanceTelemetry.CreateMarkType());
			// The block size here must match the sizeof passed to hkMemSmallBlockFree in Dispose
			// and in the catch below.
			PlaybackHandlerSignaler* playbackHandlerSignaler = (PlaybackHandlerSignaler*)NativeCalls.hkMemSmallBlockAlloc(sizeof(PlaybackHandlerSignaler));
			if (playbackHandlerSignaler != null)
			{
				try
				{
					*playbackHandlerSignaler = new PlaybackHandlerSignaler(this, m_client);
				}
				catch
				{
					// Freeing before rethrowing leaves nothing behind. Neither addReference below
					// has run yet.
					NativeCalls.hkMemSmallBlockFree(playbackHandlerSignaler, sizeof(PlaybackHandlerSignaler));
					throw;
				}
			}
			m_signaler = playbackHandlerSignaler;
			// Each addReference here is balanced by exactly one removeReference in Dispose.
			m_client->addReference();
			m_playbackHandler->addReference();
		}

		~PlaybackHandler()
		{
			Dispose(false);
		}

		/// <exclude/>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe void Dispose(Boolean disposing)
		{
			// Only m_playbackHandler is checked and cleared. m_client keeps its value, so this
			// guard is the only thing that stops the client's reference from being released twice.
			if (m_playbackHandler == null)
			{
				return;
			}
			// Both paths release only native objects, so the finalizer can safely run the same
			// sequence.
			if (disposing)
			{
				m_client->removeReference();
				m_playbackHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(PlaybackHandlerSignaler));
			}
			else
			{
				m_client->removeReference();
				m_playbackHandler->removeReference();
				NativeCalls.hkMemSmallBlockFree(m_signaler, sizeof(PlaybackHandlerSignaler));
			}
			m_playbackHandler = null;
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
		unsafe PlaybackHandlerSignaler* m_signaler;
		/// <exclude/>
		unsafe hkVdbClient* m_client;
		/// <exclude/>
		unsafe hkVdbPlaybackHandler* m_playbackHandler;
		/// <exclude/>
		Boolean m_expensiveFrameUpdateSuspended;
	}
}
