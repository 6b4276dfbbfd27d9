/*
 * Defines small keys built from an ActionType, an action index and an instance ID, held in three
 * dynamic buffer element types with the same fields, plus a buffer element that holds only an
 * instance ID. ActionOverrideEventForInput converts into the other two through GetOriginalEvent
 * and GetCopyEvent, and ActionOverrideEventCopy converts back to the input form. Each conversion
 * copies all three fields unchanged. ActionOverrideEvent and the input type both compare every
 * field and hash with the same formula.
 */
using System;
using Unity.Entities;
using UnityEngine;


namespace DORVILIN.Core.Components
{
    /// <summary>
    /// Byte-backed, with None at 0, so a zeroed struct reads None. The other members count up
    /// implicitly from Initialization = 1 to OnCursorExit = 9, so inserting or reordering a member
    /// changes the number of every member after it.
    /// </summary>
    public enum ActionType : byte
    {
        None = 0,
        
        Initialization,
        OnStart,
        Raycast,

        OnTriggerEnter,
        OnTriggerStay,
        OnTriggerExit,
        
        OnCursorEnter,
        OnCursorStay,
        OnCursorExit,
    }

    [Serializable]
    public struct ActionOverrideEvent : IBufferElementData, IEquatable<ActionOverrideEvent>
    {
        public ActionType ActionType;
        public uint ActionIndex;
        public int InstanceID;
        
        public ActionOverrideEvent(ActionType type, uint actionIndex, int instanceID)
        {
            ActionType = type;
            this.ActionIndex = actionIndex;
            InstanceID = instanceID;
        }

        /// <summary>
        /// Matches on all three fields; GetHashCode below mixes the same three fields, so equal
        /// values always produce equal hashes.
        /// </summary>
        public bool Equals(ActionOverrideEvent other)
        {
            return ActionType == other.ActionType && ActionIndex == other.ActionIndex && InstanceID == other.InstanceID;
        }

        /// <summary>
        /// Starts at 17 and, for each field, multiplies by 23 and adds that field's hash, wrapping
        /// on overflow inside unchecked. Example: OnStart (2), index 0 and ID 5 give 17*23+2 = 393,
        /// then 393*23+0 = 9039, then 9039*23+5 = 207902.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + (byte)ActionType;
                hash = hash * 23 + ActionIndex.GetHashCode();
                hash = hash * 23 + InstanceID.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return "Type:" +ActionType.ToString()+ " :imdex "+ ActionIndex.ToString()+ " :ID "+ InstanceID.ToString();
        }
    }

    /// <summary>
    /// Same fields and formulas as ActionOverrideEvent but a distinct type, so one entity can carry
    /// a buffer of each kind separately.
    /// </summary>
    public struct ActionOverrideEventForInput : IBufferElementData, IEquatable<ActionOverrideEventForInput>
    {
        public ActionType ActionType;
        public uint ActionIndex;
        public int InstanceID;
        
        public ActionOverrideEventForInput(ActionType type, uint actionIndex, int instanceID)
        {
            ActionType = type;
            this.ActionIndex = actionIndex;
            InstanceID = instanceID;
        }

        public bool Equals(ActionOverrideEventForInput other)
        {
            return ActionType == other.ActionType && ActionIndex == other.ActionIndex && InstanceID == other.InstanceID;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + (byte)ActionType;
                hash = hash * 23 + ActionIndex.GetHashCode();
                hash = hash * 23 + InstanceID.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return "Type:" +ActionType.ToString()+ " :imdex "+ ActionIndex.ToString()+ " :ID "+ InstanceID.ToString();
        }
        
        public ActionOverrideEvent GetOriginalEvent()
        {
            return new ActionOverrideEvent(ActionType, ActionIndex, InstanceID);
        }

        public ActionOverrideEventCopy GetCopyEvent()
        {
            return new ActionOverrideEventCopy(ActionType, ActionIndex, InstanceID);
        }
    }

    /// <summary>
    /// A round trip from ForInput to Copy and back through GetCopyEvent and GetOriginalEvent
    /// returns an equal value, because each step copies all three fields.
    /// </summary>
    public struct ActionOverrideEventCopy : IBufferElementData, IEquatable<ActionOverrideEventCopy>
    {
        public ActionType ActionType;
        public uint ActionIndex;
        public int InstanceID;
        
        public ActionOverrideEventCopy(ActionType type, uint actionIndex, int instanceID)
        {
            ActionType = type;
            this.ActionIndex = actionIndex;
            InstanceID = instanceID;
        }

        public bool Equals(ActionOverrideEventCopy other)
        {
            return ActionType == other.ActionType && ActionIndex == other.ActionIndex && InstanceID == other.InstanceID;
        }

        public ActionOverrideEventForInput GetOriginalEvent()
        {
            return new ActionOverrideEventForInput(ActionType, ActionIndex, InstanceID);
        }
    }

    /// <summary>
    /// Equality and hash use InstanceID only; the hash is 17*23 + InstanceID, so ID 5 hashes to
    /// 396.
    /// </summary>
    public struct EventedObjectElement : IBufferElementData, IEquatable<EventedObjectElement>
    {
        public int InstanceID;

        public EventedObjectElement(int instanceID)
        {
            this.InstanceID = instanceID;
        }
        
        public bool Equals(EventedObjectElement other)
        {
            return other.InstanceID == this.InstanceID;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + InstanceID.GetHashCode();
                return hash;
            }
        }
    }
}
