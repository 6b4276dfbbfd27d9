using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Havok.Vdb
{
	#region Eventsources

	/// <summary>
	/// Emitted when a process is registerd with the Client.
	/// </summary>
	public sealed class ProcessRegisteredEventArgs : ProcessEventArgs
	{
		/// <summary>
		/// The friendly name of the process.
		/// </summary>
		public String Name { get { return _Name; } }
		/// <summary>
		/// The name is whatever text the process registered with.
		/// </summary>
		internal String _Name;

		/// <summary>
		/// The process options.
		/// </summary>
		public Object Options { get { return _Options; } }
		/// <summary>
		/// Options is typed as Object. Listeners must cast it to the concrete type they expect.
		/// </summary>
		internal Object _Options;
	}

	/// <summary>
	/// Emitted when the name or options of a process registered with the Client changed.
	/// </summary>
	public sealed class ProcessUpdatedEventArgs : ProcessEventArgs
	{
		/// <summary>
		/// The process options. This object usually contains other objects and collections.
		/// </summary>
		public Object Options { get { return _Options; } }
		/// <summary>
		/// Options may be a nested graph of objects, and listeners get the instance itself.
		/// </summary>
		internal Object _Options;
	}
	
	/// <summary>
	/// Emitted when process states change, for example selection or application enabled states.
	/// </summary>
	/// <seealso cref="Havok.Vdb.ProcessSelectionChangedEventArgs.Selected"/>
	public sealed class ProcessSelectionChangedEventArgs : ProcessEventArgs
	{
		/// <summary>
		/// true if the Process has been selected, false if is it no longer selected.
		/// </summary>
		public Boolean Selected { get { return _Selected; } }
		/// <summary>
		/// False means the process lost its selection. A listener tracking selection must handle
		/// both values.
		/// </summary>
		internal Boolean _Selected;
	}

	/// <summary>
	/// Emitted when a category for a process is registered with the Client.
	/// </summary>
	public sealed class CategoryRegisteredEventArgs : ProcessEventArgs
	{
		/// <summary>
		/// The friendly name for the category.
		/// </summary>
		public String Name { get { return _Name; } }
		internal String _Name;

		/// <summary>
		/// The category ID.
		/// </summary>
		public Int32 CategoryId { get { return _CategoryId; } }
		/// <summary>
		/// The category ID is scoped to the process given by ProcessId.
		/// </summary>
		internal Int32 _CategoryId;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.ProcessRegisteredEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.ProcessRegisteredEvent"/>
	/// <seealso cref="Havok.Vdb.ProcessHandler.ProcessRegistered"/>
	public class ProcessRegisteredEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event ProcessRegisteredEventHandler Event
		{
			// Subscribing the same handler twice makes it run twice per event.
			add { m_delegate = (ProcessRegisteredEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (ProcessRegisteredEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(ProcessHandler handler, ProcessRegisteredEventArgs args)
#pragma warning restore 108,114
		{
			if (m_delegate != null)
			{
				// All listeners share one args object and run synchronously. An exception from one
				// stops the rest.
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
		ProcessRegisteredEventHandler m_delegate;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.ProcessUpdatedEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.ProcessUpdatedEvent"/>
	/// <seealso cref="Havok.Vdb.ProcessHandler.ProcessUpdated"/>
	public class ProcessUpdatedEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event ProcessUpdatedEventHandler Event
		{
			add { m_delegate = (ProcessUpdatedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (ProcessUpdatedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(ProcessHandler handler, ProcessUpdatedEventArgs args)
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
		ProcessUpdatedEventHandler m_delegate;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.ProcessSelectionChangedEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.ProcessSelectionChangedEvent"/>
	/// <seealso cref="Havok.Vdb.ProcessHandler.ProcessSelectionChanged"/>
	public class ProcessSelectionChangedEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event ProcessSelectionChangedEventHandler Event
		{
			add { m_delegate = (ProcessSelectionChangedEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (ProcessSelectionChangedEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(ProcessHandler handler, ProcessSelectionChangedEventArgs args)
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
		ProcessSelectionChangedEventHandler m_delegate;
	}

	/// <summary>
	/// Eventsource for <see cref="Havok.Vdb.CategoryRegisteredEvent"/>.
	/// </summary>
	/// <seealso cref="Havok.Vdb.CategoryRegisteredEvent"/>
	/// <seealso cref="Havok.Vdb.ProcessHandler.CategoryRegistered"/>
	public class CategoryRegisteredEventSource
	{
		/// <summary>
		/// Adds or removes a listener to this event.
		/// </summary>
		public event CategoryRegisteredEventHandler Event
		{
			add { m_delegate = (CategoryRegisteredEventHandler)Delegate.Combine(m_delegate, value); }
			remove { m_delegate = (CategoryRegisteredEventHandler)Delegate.Remove(m_delegate, value); }
		}

#pragma warning disable 108,114
		[SpecialName]
		public void raise_Event(ProcessHandler handler, CategoryRegisteredEventArgs args)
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
		CategoryRegisteredEventHandler m_delegate;
	}
	#endregion

	/// <summary>
	/// A specialization of the ProcessEventArgs that provides access to the information about a process.
	/// </summary>
	public class ProcessEventArgs
	{
		/// <summary>
		/// The ID of the process to which this object pertains.
		/// </summary>
		/// <seealso cref="Havok.Vdb.ProcessHandler.GetNextProcessId"/>
		public virtual Int32 ProcessId { get { return _ProcessId; } }
		/// <summary>
		/// The property is virtual, so a derived args type may report a different ID than the
		/// stored field.
		/// </summary>
		internal Int32 _ProcessId;
	}

	/// <summary>
	/// Used to control and stay notified of process events in the specific <see cref="Havok.Vdb.ConnectionInfo"/>.
	/// </summary>
	public sealed class Process
	{
		/// <summary>
		/// The constructor leaves _ProcessId at 0 and _Name null. They must be assigned separately
		/// before ProcessId and Name carry meaning.
		/// </summary>
		internal Int32 _ProcessId;
		internal String _Name;
		/// <summary>
		/// Process takes no reference on this native handler here, so it must not be used after the
		/// handler is released.
		/// </summary>
		internal unsafe hkVdbProcessHandler* m_processHandler;

		// Tweaker access
		internal unsafe NativeProcessOptionsTweaker* m_tweaker;
		internal ObjectHandler m_cliObjectHandler;

		/// <summary>
		/// A unique ID for this process.
		/// </summary>
		public Int32 ProcessId { get { return _ProcessId; } }

		/// <summary>
		/// The friendly name of this process.
		/// </summary>
		public String Name { get { return _Name; } }

		/// <summary>
		/// The pointers and object handler are only stored. No references are added and nothing is
		/// validated.
		/// </summary>
		internal unsafe Process(hkVdbProcessHandler* processHandler, NativeProcessOptionsTweaker* tweaker, ObjectHandler cliObjectHandler)
		{
			this.m_processHandler = processHandler;
			this.m_tweaker = tweaker;
			this.m_cliObjectHandler = cliObjectHandler;
		}

	}

	/// <summary>
	/// The process handler dispatches events regarding processes for the Client.
	/// </summary>
	/// <seealso cref="Havok.Vdb.ProcessEventArgs"/>
	/// <seealso cref="Havok.Vdb.ProcessRegisteredEvent"/>
	/// <seealso cref="Havok.Vdb.ProcessUpdatedEvent"/>
	/// <seealso cref="Havok.Vdb.ProcesSelectionChangedEvent"/>
	/// <seealso cref="Havok.Vdb.CategoryRegisteredEvent"/>
	public sealed partial class ProcessHandler : IDisposable
	{
		/// <summary>
		/// A process handler is used to enable or disable processes, as well as query settings within the Client.
		/// </summary>
		public readonly ProcessRegisteredEventSource ProcessRegistered;
		/// <summary>
		/// Emitted when the name or options of a registered process changed.
		/// </summary>
		public readonly ProcessUpdatedEventSource ProcessUpdated;
		/// <summary>
		/// Emitted when the selection state of a process changed.
		/// </summary>
		public readonly ProcessSelectionChangedEventSource ProcessSelectionChanged;
		/// <summary>
		/// Emitted when a category for a process is registered.
		/// </summary>
		public readonly CategoryRegisteredEventSource CategoryRegistered;


		internal void OnProcessRegistered(ProcessRegisteredEventArgs args)
		{
			ProcessRegistered.raise_Event(this, args);
		}

		internal void OnProcessUpdated(ProcessUpdatedEventArgs args)
		{
			ProcessUpdated.raise_Event(this, args);
		}

		internal void OnProcessSelectionChanged(ProcessSelectionChangedEventArgs args)
		{
			ProcessSelectionChanged.raise_Event(this, args);
		}

		internal void OnCategoryRegistered(CategoryRegisteredEventArgs args)
		{
			CategoryRegistered.raise_Event(this, args);
		}


		//
		// Tweaker API access
		//

		internal unsafe void OnCanTweakObjectsChanged(ObjectHandler sender, Boolean canTweakObjects)
		{
			// This does nothing when no signaler exists.
			ProcessHandlerSignaler* csignaler = m_signaler;
			if (csignaler != null)
			{
				m_signaler->callAvailableTweakerCallback();
			}
		}


		~ProcessHandler()
		{
			Dispose(false);
		}

		/// <exclude/>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe void Dispose(Boolean disposing)
		{
			// Both paths unsubscribe before disposing the signaler, so no tweak-availability
			// callback can reach a signaler that is already disposed.
			if (disposing)
			{
				// Without this, the object handler's event keeps this instance reachable and keeps
				// calling into it.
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
			// GC.SuppressFinalize stops the finalizer from running this sequence a second time
			// after an explicit Dispose.
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		/// <exclude/>
		ObjectHandler m_cliObjectHandler;
		/// <exclude/>
		unsafe NativeProcessOptionsTweaker* m_tweaker;
		/// <exclude/>
		unsafe ProcessHandlerSignaler* m_signaler;
		/// <exclude/>
		unsafe hkVdbProcessHandler* m_processHandler;
	}
}
