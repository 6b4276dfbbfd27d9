/*
 * Declares the shared vocabulary of the Havok.Vdb managed layer and the native C++ types it
 * reaches. It has plain enums and [Flags] bit sets for camera, drawing, rendering, selection,
 * playback, logging and connection settings. It has event delegates that pair a typed handler or
 * surface with an args object, and interfaces describing objects, properties, timer trees, memory
 * nodes, render widgets and progress estimates. The rest are value types marked NativeCppClass
 * whose explicit StructLayout Size fixes their byte footprint, so managed code can embed or point
 * to native objects without seeing their members. Flag members are combined with bitwise OR, and
 * several enums define a Default built from specific members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Havok.Vdb
{
    /// <summary>
    /// With no explicit values, Disabled is 0, CounterClockWise 1 and ClockWise 2, so a
    /// default-initialised BackfaceCulling field means culling is disabled.
    /// </summary>
    public enum BackfaceCulling
    {
        Disabled,
        CounterClockWise,
        ClockWise
    }

    public interface CameraController
    {
        string Name { get; }
        void SetEnabled(bool enabled);
    }

    /// <summary>
    /// The first parameter is typed as DisplayHandler rather than object, so subscribers reach its
    /// members without a cast; the other event delegates here follow the same typed-sender pattern.
    /// </summary>
    public delegate void CameraEventHandler(DisplayHandler handler, CameraEventArgs args);

    /// <summary>
    /// Default is 0, so a default value sets none of the four bits; test bits with a mask such as
    /// (flags &amp; LookAtPrimaryPointOfInterest) != 0, because HasFlag(Default) returns true for
    /// every value.
    /// </summary>
    [Flags]
    public enum CameraFlags : uint
    {
        LookAtPrimaryPointOfInterest = 1 << 0,
        LookAtPrimaryGeometryCenter = 1 << 1,
        KeepRelativeToPrimaryPointOfInterest = 1 << 2,
        KeepRelativeToPrimaryGeometryCenter = 1 << 3,
        Default = 0
    }

    public delegate void CameraInputDragThresholdCrossedEventHandler(RenderSurface renderSurface);

    public delegate void CanTweakObjectsChangedEventHandler(ObjectHandler handler, bool canTweakObjects);

    /// <summary>
    /// None is 0 and Unknown takes bit 0, so Unknown is a real bit rather than the empty value;
    /// SaveCommandInputBuffer | QuickStartRecording is 2 | 4 = 6.
    /// </summary>
    [Flags]
    public enum Capabilities : uint
    {
        None = 0,
        Unknown = 1 << 0,
        SaveCommandInputBuffer = 1 << 1,
        QuickStartRecording = 1 << 2
    }

    public delegate void CategoryRegisteredEventHandler(ProcessHandler handler, CategoryRegisteredEventArgs args);

    /// <summary>
    /// The declared field is 8 bytes but Size = 0x10 pads the struct to 16, so sizeof and
    /// Marshal.SizeOf both report 16 and arrays of it step 16 bytes per element.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x10)]
    internal unsafe struct ClientSignaler
    {
        private long field_0;
    }

    /// <summary>
    /// Backed by a byte, so each value takes one byte; an unchecked cast of the int 257 yields 1,
    /// because only the low eight bits survive.
    /// </summary>
    public enum CommandValueType : byte
    {
        PATCH_INFO = 0,
        EXECUTED_PATH_INFO = 1
    }

    /// <summary>
    /// Disconnected is 0 and therefore the default; Errored is a distinct fourth state and not a
    /// kind of Disconnected.
    /// </summary>
    public enum ConnectedState
    {
        Disconnected,
        Connecting,
        Connected,
        Errored
    }

    public delegate void ConnectionEventHandler(Client client, ConnectionInfo connectionInfo);

    public enum ConnectionType
    {
        None,
        File,
        Network
    }

    /// <summary>
    /// All is 1 | 2 = 3; with no zero member, a value of 0 formats as "0" rather than a name.
    /// </summary>
    [Flags]
    public enum ConnectivityFlags : uint
    {
        IncomingConnections = 1 << 0,
        OutgoingConnections = 1 << 1,
        All = IncomingConnections | OutgoingConnections
    }

    public delegate void CustomCmdReceivedEventHandler(CustomHandler handler, CustomCmdReceivedArgs args);

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x48)]
    internal unsafe partial struct CustomHandlerSignaler
    {
        /// <summary>
        /// This part declares only this eight-byte field; the attribute Size of 0x48 fixes the
        /// whole struct at 72 bytes.
        /// </summary>
        private long field_0;
    }

    public delegate void CustomPatchReportCmdReceivedEventHandler(CustomPatchReportHandler handler, CustomPatchReportCmdReceivedArgs args);

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x48)]
    internal unsafe partial struct CustomPatchReportHandlerSignaler
    {
        private long field_0;
    }

    /// <summary>
    /// Size 0x68 pads this to 104 bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x68)]
    internal unsafe struct DisplayHandlerSignaler
    {
        private long field_0;
    }

    public interface DisplayOptions
    {
        Vector Up { get; set; }
        float UnitSize { get; set; }
        Aabb DisplayBounds { get; set; }
        Handedness Handedness { get; set; }
        BackfaceCulling BackfaceCulling { get; set; }
        bool OnlyDefaultOptionsSet { get; set; }
    }

    public delegate void DisplayOptionsSetEventHandler(DisplayHandler handler, DisplayOptionsSetEventArgs args);

    /// <summary>
    /// Default is 1 | 2 | 4 | 8 | 16 = 31 (0x1F), so it turns on all five drawing bits at once.
    /// </summary>
    [Flags]
    public enum DrawFlags : uint
    {
        DrawPointsOfInterest = 1 << 0,
        DrawCameraToAxis = 1 << 1,
        DrawHighlightedBox = 1 << 2,
        DrawSelectedBox = 1 << 3,
        VisualizeDisplaySelection = 1 << 4,
        Default = DrawPointsOfInterest | DrawCameraToAxis | DrawHighlightedBox | DrawSelectedBox | VisualizeDisplaySelection
    }

    public delegate void FileCmdReceivedEventHandler(FileHandler handler, FileCmdReceivedArgs args);

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x48)]
    internal unsafe partial struct FileHandlerSignaler
    {
        private long field_0;
    }

    /// <summary>
    /// The axis members follow the three fit modes, so PositiveX is 3 and NegativeZ is 8; for axis
    /// index a (X 0, Y 1, Z 2) the positive member is 3 + 2a and the negative one 4 + 2a, e.g.
    /// NegativeY = 4 + 2 = 6.
    /// </summary>
    public enum FitCameraOperation
    {
        UnitCubeFromAndTo,
        DefaultFromAndTo,
        DefaultTo,
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }

    public enum FitCameraTarget
    {
        World,
        Selection
    }

    /// <summary>
    /// Values rise in order NotStarted 0, Started 1, Completed 2, so a test such as state &gt;=
    /// FrameState.Started matches both Started and Completed.
    /// </summary>
    public enum FrameState
    {
        NotStarted,
        Started,
        Completed
    }

    public delegate void FrameStatsUpdatedEventHandler(StatsHandler handler, FrameStatsUpdatedEventArgs args);

    public enum GeometryFileFormat
    {
        BinaryTagfileFormat,
        TextTagfileFormat
    }

    public enum Handedness
    {
        Right,
        Left
    }

    public delegate void HasRenderObjectsChangedEventHandler(RenderSurface renderSurface, bool hasRenderObjects);

    /// <summary>
    /// All counters are 64-bit longs, so values above the 2^31 range of an int fit without
    /// overflow.
    /// </summary>
    public interface IMemoryNode
    {
        string Name { get; }
        long MemAllocated { get; }
        long MemAvailable { get; }
        long MemInUse { get; }
        long MemLargestBlock { get; }
        long MemPeakInUse { get; }
        long MemTotalAvailable { get; }
    }

    public interface IProperty
    {
        string Name { get; }
        object Value { get; }
        IReadOnlyDictionary<string, IProperty> Attributes { get; }
    }

    /// <summary>
    /// Four dormant interfaces share the IsDormant property but differ in what Resurrect takes: a
    /// native RecordVar pointer; an id, pointer and ObjectFlags; nothing; or a pointer and a bool.
    /// The pointer forms need an unsafe context at the call site.
    /// </summary>
    internal interface IDormantRecord
    {
        unsafe bool Resurrect(hkReflect.RecordVar* record);

        bool IsDormant { get; set; }
    }

    internal interface IDormantRecordWithFlags
    {
        unsafe bool Resurrect(ulong id, hkReflect.RecordVar* record, ObjectFlags flags);

        bool IsDormant { get; set; }
    }

    internal interface IDormantObject
    {
        bool Resurrect();

        bool IsDormant { get; set; }
    }

    internal interface IDormantRecordWithToggle
    {
        unsafe bool Resurrect(hkReflect.RecordVar* record, bool toggle);

        bool IsDormant { get; set; }
    }

    /// <summary>
    /// Nodes form a tree through Children, and both lookup methods take a path string;
    /// FindOrCreateChild may add nodes, while FindChild only searches.
    /// </summary>
    public interface ITimerNode
    {
        NodeType Type { get; }
        string Path { get; }
        string Name { get; }
        float ValueSum { get; }
        uint CountSum { get; }
        uint TotalChildCallCount { get; }
        IReadOnlyList<float> ThreadData { get; }
        IReadOnlyList<uint> ThreadDataCount { get; }
        ITimerNode.EnabledFlags Enabled { get; set; }
        Color Color { get; set; }
        IReadOnlyList<ITimerNode> Children { get; }
        ITimerNode FindChild(string pathToNode);
        ITimerNode FindOrCreateChild(string pathToNode);

        /// <summary>
        /// Default is 1 | 2 | 4 = 7, so StatLineGraph (8) is off unless a caller ORs it in.
        /// </summary>
        [Flags]
        public enum EnabledFlags : uint
        {
            StatText = (1 << 0),
            DeprecatedStatBarGraph = (1 << 1),
            StatBarGraph = (1 << 2),
            StatLineGraph = (1 << 3),
            Default = StatText | DeprecatedStatBarGraph | StatBarGraph
        }

        /// <summary>
        /// Members run from Timer = 0 to TimerDeduction = 6 in declaration order.
        /// </summary>
        public enum NodeType
        {
            Timer,
            TimerDrawCall,
            Directory,
            Single,
            MetaData,
            GpuHandle,
            TimerDeduction
        }
    }

    /// <summary>
    /// Value is redeclared with a setter, hiding IProperty.Value; code holding an IProperty sees
    /// the get-only member, and one public get/set property satisfies both interfaces. Setting
    /// Value is expected to pair with the PropertyChanged event from INotifyPropertyChanged.
    /// </summary>
    public interface IWritableProperty : System.ComponentModel.INotifyPropertyChanged, IProperty
    {
        object Value { get; set; }
    }

    public enum KeyNavigationDirection
    {
        StrafeLeft,
        StrafeRight,
        MoveForward,
        MoveBackward,
        MoveUp,
        MoveDown
    }

    /// <summary>
    /// Numbering starts at 1, so Error 1, Warning 2, Info 3, Debug 4; default(LogLevel) is 0, which
    /// names no member.
    /// </summary>
    public enum LogLevel
    {
        Error = 1,
        Warning,
        Info,
        Debug
    }

    public enum LogSource
    {
        Server,
        Client
    }

    public delegate void MemStatsUpdatedEventHandler(StatsHandler handler, MemStatsUpdatedEventArgs args);

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x10)]
    internal unsafe struct NativeProcessOptionsTweaker
    {
        /// <summary>
        /// Size 0x10 pads this to 16 bytes, twice the declared field.
        /// </summary>
        private long field_0;
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x10)]
    internal unsafe struct NativeServerSettingsTweaker
    {
        private long field_0;
    }

    /// <summary>
    /// Ptr and Type are 64-bit longs, and properties come in two name-keyed dictionaries:
    /// Properties and RawProperties.
    /// </summary>
    public interface Object
    {
        long Ptr { get; }
        long Type { get; }
        string TypeName { get; }
        IReadOnlyDictionary<string, IProperty> Properties { get; }
        IReadOnlyDictionary<string, IProperty> RawProperties { get; }
    }

    /// <summary>
    /// Default is 1 | 2 = 3. Update (0x10000000) and Displayable (0x20000000) sit far above the
    /// four low bits, so masking with 0xF isolates Visible through RootObjectContainer.
    /// </summary>
    [Flags]
    public enum ObjectFlags : uint
    {
        None = 0,
        Visible = 1 << 0,
        Queryable = 1 << 1,
        Transient = 1 << 2,
        RootObjectContainer = 1 << 3,
        Default = Visible | Queryable,
        Update = 1 << 28,
        Displayable = 1 << 29
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x58)]
    internal unsafe struct ObjectHandlerSignaler
    {
        private long field_0;
    }

    public delegate void ObjectsChangedEventHandler(ObjectHandler handler, ObjectsChangedEventArgs args);

    /// <summary>
    /// Adds a list of 64-bit ids to ObjectsChangedEvent.
    /// </summary>
    public interface ObjectsEvent : ObjectsChangedEvent
    {
        IList<ulong> Ids { get; }
    }

    public enum PerfStatsType
    {
        Remote,
        Local,
        LocalLive
    }

    public delegate void PerfStatsUpdatedEventHandler(StatsHandler handler, PerfStatsUpdatedEventArgs args);

    public enum PlaybackDirection
    {
        Forward,
        Backward
    }

    /// <summary>
    /// Values 0x100 to 0x2000 occupy bits 8 to 13, leaving bits 0 to 7 unused by this enum;
    /// Recording | Caching is 0x100 | 0x800 = 0x900.
    /// </summary>
    [Flags]
    public enum PlaybackFlags : uint
    {
        Recording = 0x100,
        Replaying = 0x200,
        FastReplay = 0x400,
        Caching = 0x800,
        FrameEnded = 0x1000,
        AvailableCommandsProcessed = 0x2000
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x58)]
    internal unsafe partial struct PlaybackHandlerSignaler
    {
        private long field_0;
    }

    public delegate void PlaybackInfoUpdatedEventHandler(PlaybackHandler handler, PlaybackInfoUpdatedArgs args);

    /// <summary>
    /// Members come in adjacent pairs: even values (RecordStarting 0, RecordStopping 2,
    /// ReplaySaving 4) are the -ing forms, and the next odd value is the matching past-tense
    /// action.
    /// </summary>
    public enum PlaybackSaveAction
    {
        RecordStarting,
        RecordStarted,
        RecordStopping,
        RecordStopped,
        ReplaySaving,
        ReplaySaved
    }

    public delegate void PlaybackSaveEventHandler(PlaybackHandler handler, PlaybackSaveArgs args);

    public enum PlaybackState
    {
        Playing,
        Paused
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x58)]
    internal unsafe partial struct ProcessHandlerSignaler
    {
        private long field_0;
    }

    public delegate void ProcessRegisteredEventHandler(ProcessHandler handler, ProcessRegisteredEventArgs args);

    public delegate void ProcessSelectionChangedEventHandler(ProcessHandler handler, ProcessSelectionChangedEventArgs args);

    public delegate void ProcessUpdatedEventHandler(ProcessHandler handler, ProcessUpdatedEventArgs args);

    /// <summary>
    /// Size 0x68 pads this to 104 bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x68)]
    internal unsafe struct ProgressReporterSignaler
    {
        private long field_0;
    }

    /// <summary>
    /// Default is 8 | 32 | 64 | 128 = 232 (0xE8): selection visualisation plus all three batching
    /// bits; RandomizedColors, Wireframe, OutlineFaces and HideAll stay off.
    /// </summary>
    [Flags]
    public enum RenderFlags : uint
    {
        RandomizedColors = 1 << 0,
        Wireframe = 1 << 1,
        OutlineFaces = 1 << 2,
        VisualizeGeometrySelection = 1 << 3,
        HideAll = 1 << 4,
        BatchOpaqueGeometries = 1 << 5,
        BatchTransparentGeometries = 1 << 6,
        BatchInstancedGeometries = 1 << 7,
        Default = VisualizeGeometrySelection | BatchOpaqueGeometries | BatchTransparentGeometries | BatchInstancedGeometries
    }

    /// <summary>
    /// Colour comes from several properties: UserColor and RandomizedColor are settable,
    /// ServerColor and CurrentColor are read-only, and EnableUserColor is a separate switch.
    /// </summary>
    public interface RenderObject
    {
        ulong Id { get; }
        uint SubGeometryIndex { get; }
        uint NumTriangles { get; }
        uint NumVertices { get; }
        Color UserColor { get; set; }
        Color ServerColor { get; }
        Color CurrentColor { get; }
        Color RandomizedColor { get; set; }
        bool EnableUserColor { get; set; }
        RenderObjectVisibility Visibility { get; set; }
        bool IsHighlighted { get; set; }
        bool IsSelected { get; set; }
        Aabb BoundingBox { get; }
        Transform Transform { get; }
    }

    /// <summary>
    /// A mutable struct of public fields; in its default value Object is null, since the field is
    /// an interface reference.
    /// </summary>
    public struct RenderObjectHitResults
    {
        public RenderObject Object;
        public Vector WorldSpaceHitPoint;
        public Vector LocalSpaceHitPoint;
    }

    /// <summary>
    /// NeverVisible is 0 and therefore the default.
    /// </summary>
    public enum RenderObjectVisibility
    {
        NeverVisible,
        Hideable,
        AlwaysVisible
    }

    /// <summary>
    /// A plain value struct, so assignment copies all seven fields; timing values are doubles and
    /// command counts are ints.
    /// </summary>
    public struct RenderStats
    {
        public double RenderFps;
        public double UpdateFrameMs;
        public double DrawFrameMs;
        public int EnqueuedCmds;
        public int DependentCmds;
        public int NewCmds;
        public int CompletedCmds;
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x50)]
    internal unsafe struct RenderSurfaceSignaler
    {
        private long field_0;
    }

    /// <summary>
    /// Installed and Enabled are independent booleans, and SupportedInputs reports which
    /// RenderWidgetInputTypes bits the widget handles.
    /// </summary>
    public interface RenderWidget
    {
        string Name { get; }
        IReadOnlyCollection<WritableProperty> Options { get; }
        bool Installed { get; set; }
        bool Enabled { get; set; }
        RenderWidgetInputTypes SupportedInputs { get; }
    }

    /// <summary>
    /// A collection is itself a RenderWidget, so it can appear in another collection's Widgets
    /// list. AddWidget takes params object[], which allows a call with no arguments.
    /// </summary>
    public interface RenderWidgetCollection : RenderWidget
    {
        RenderWidget AddWidget(params object[] @params);
        bool RemoveWidget(RenderWidget widget);
        IReadOnlyList<RenderWidget> Widgets { get; }
    }

    /// <summary>
    /// Point is the System.Windows type, so both hit points carry double coordinates.
    /// </summary>
    public struct RenderWidgetHitResults
    {
        public RenderWidget Widget;
        public Point ScreenSpaceHitPoint;
        public Point WidgetSpaceHitPoint;
    }

    /// <summary>
    /// All is 1 | 2 = 3.
    /// </summary>
    [Flags]
    public enum RenderWidgetInputTypes : uint
    {
        None = 0,
        Mouse = 1 << 0,
        Keyboard = 1 << 1,
        All = Mouse | Keyboard
    }

    public delegate void SelectionChangedEventHandler(RenderSurface renderSurface, SelectionChangedEventArgs args);

    /// <summary>
    /// Values are 1, 4 and 8, and no member uses 2. Default is 1 | 8 = 9, leaving
    /// ModifySelectionOnGrabbingGeometry (4) off.
    /// </summary>
    [Flags]
    public enum SelectionFlags : uint
    {
        IgnoreUnhighlightedSelections = 1 << 0,
        ModifySelectionOnGrabbingGeometry = 1 << 2,
        ModifyLocalPoiOnGrabbingGeometry = 1 << 3,
        Default = IgnoreUnhighlightedSelections | ModifyLocalPoiOnGrabbingGeometry
    }

    public delegate void ServerSettingsUpdatedEventHandler(SetupHandler handler, ServerSettingsUpdatedEventArgs args);

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x58)]
    internal unsafe partial struct SetupHandlerSignaler
    {
        private long field_0;
    }

    /// <summary>
    /// Exposes both Protocol and MinProtocol alongside PointerSize and IsLittleEndian as read-only
    /// values.
    /// </summary>
    public interface SetupInfo
    {
        int Protocol { get; }
        int MinProtocol { get; }
        int SdkVersion { get; }
        string PlatformString { get; }
        string CompilerString { get; }
        int PointerSize { get; }
        bool IsLittleEndian { get; }
    }

    public delegate void SetupInfoUpdatedEventHandler(SetupHandler handler, SetupInfoUpdatedEventArgs args);

    /// <summary>
    /// PaddedStateA, PaddedStateB and PaddedStateC share one shape: an eight-byte field padded to
    /// 0x50 (80) bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x50)]
    internal unsafe struct PaddedStateA
    {
        private long field_0;
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x50)]
    internal unsafe struct PaddedStateB
    {
        private long field_0;
    }

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x50)]
    internal unsafe struct PaddedStateC
    {
        private long field_0;
    }

    public delegate void TextCmdReceivedEventHandler(TextHandler handler, TextCmdReceivedArgs args);

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x100)]
    internal unsafe partial struct TextHandlerSignaler
    {
        /// <summary>
        /// Size 0x100 makes this a 256-byte struct.
        /// </summary>
        private long field_0;
    }

    /// <summary>
    /// Extends Object with an id and IsAlive; Tweaker.TweakObject returns one of these for a given
    /// ulong id.
    /// </summary>
    public interface TweakableObject : Object
    {
        ulong Id { get; }
        bool IsAlive { get; }
    }

    /// <summary>
    /// CanTweakObjects is read-only here; CanTweakObjectsChangedEventHandler carries changes to the
    /// same bool.
    /// </summary>
    public interface Tweaker
    {
        bool CanTweakObjects { get; }
        TweakableObject TweakObject(ulong id);
    }

    public interface VdbObject : Object
    {
        ulong Id { get; }
    }

    /// <summary>
    /// Adds an ObjectFlags value to the id-bearing VdbObject.
    /// </summary>
    public interface VdbReadOnlyObject : VdbObject
    {
        ObjectFlags Flags { get; }
    }

    /// <summary>
    /// Default is 1 | 128 = 129 (0x81); bits 1 to 6 have no member.
    /// </summary>
    [Flags]
    public enum WindowFlags : uint
    {
        Interop_SurfaceLockingTimeout = 1 << 0,
        MSAA = 1 << 7,
        Default = Interop_SurfaceLockingTimeout | MSAA
    }

    /// <summary>
    /// Progress is CompletedWorkItems over EstimatedWorkItems, but both are uint, so 30 / 120 gives
    /// 0 in integer division; converting to double gives 0.25.
    /// </summary>
    public interface WorkEstimate
    {
        uint CompletedWorkItems { get; }
        uint EstimatedWorkItems { get; }
        double EstimatedTimeRemaining { get; }
        string Message { get; }
        bool CanCancel { get; }
        void Cancel();
    }

    public delegate void WorkEstimateUpdatedEventHandler(ProgressReporter reporter, WorkEstimateUpdatedEventArgs args);
}

namespace Havok.Vdb.d.__l6
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal unsafe struct CoreRecord
    {
        private long field_0;
    }
}

namespace HavokCore
{
    /// <summary>
    /// Size 0x30 pads this to 48 bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x30)]
    internal unsafe struct Presets
    {
        private long field_0;
    }
}

namespace hkAssert
{
    /// <summary>
    /// Size 0x20 pads this to 32 bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x20)]
    internal unsafe struct Args
    {
        private long field_0;
    }
}

namespace hkBaseSystem
{
    /// <summary>
    /// Size 0x110 pads this to 272 bytes.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x110)]
    internal unsafe struct ThreadContext
    {
        private long field_0;
    }

    namespace Detail
    {
        /// <summary>
        /// DetailHandleA to DetailHandleE are each 8 bytes, exactly the size of their long field,
        /// so the Size adds no padding.
        /// </summary>
        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal unsafe struct DetailHandleA
        {
            private long field_0;
        }

        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal unsafe struct DetailHandleB
        {
            private long field_0;
        }

        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal unsafe struct DetailHandleC
        {
            private long field_0;
        }

        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal unsafe struct DetailHandleD
        {
            private long field_0;
        }

        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal unsafe struct DetailHandleE
        {
            private long field_0;
        }
    }
}

namespace Localization
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal unsafe struct LanguageSupport
    {
        private long field_0;
    }
}

/// <summary>
/// Declared outside any namespace, so this and the types after it live in the global namespace. 560
/// bytes.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 560)]
internal unsafe struct hkgVdbLocalLiveStatLineGraphWidget
{
    private long field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 560)]
internal unsafe struct hkgVdbLocalStatLineGraphWidget
{
    private long field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x58)]
internal unsafe struct hkgVdbPlugin
{
    private long field_0;
}

/// <summary>
/// Size 0x720 makes this 1824 bytes.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x720)]
internal unsafe struct hkgVdbPluginControl
{
    private long field_0;
}

/// <summary>
/// The field is a 4-byte int, and Size = 8 pads the struct to 8 bytes.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal unsafe struct OpaqueHandle
{
    private int field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 432)]
internal unsafe struct hkgVdbPropLineGraphWidget
{
    private long field_0;
}

/// <summary>
/// Two bytes, exactly the size of its short field.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 2)]
internal unsafe struct hkgVdbRenderFlags
{
    private short field_0;
}

/// <summary>
/// 240 bytes. Its nested public structs are still only internally reachable because the outer type
/// is internal, and CLSCompliant(false) exempts them from CLS checks.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0xF0)]
internal unsafe struct hkgVdbSelectionWidget
{
    private long field_0;

    [CLSCompliantAttribute(false)]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x60)]
    public unsafe struct SelectionChangedInfo
    {
        private long field_0;
    }

    [CLSCompliantAttribute(false)]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public unsafe struct SelectionChangedSignal
    {
        private long field_0;
    }

    [CLSCompliantAttribute(false)]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x10)]
    public unsafe struct SelectionSet
    {
        private long field_0;
    }

    [CLSCompliantAttribute(false)]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 0x30)]
    public unsafe struct SelectionSets
    {
        private long field_0;
    }
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x78)]
internal unsafe struct hkgVdbStatHeatMapWidget
{
    private long field_0;
}

/// <summary>
/// Size 0x14 makes this 20 bytes, with the declared int covering only the first 4.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x14)]
internal unsafe struct hkgVdbStatHeatMapWidgetOptions
{
    private int field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 560)]
internal unsafe struct hkgVdbStatLineGraphWidget
{
    private long field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 560)]
internal unsafe struct hkgVdbStatLineGraphWidgetBase
{
    private long field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x58)]
internal unsafe struct hkgVdbWidget
{
    private long field_0;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 264)]
internal unsafe struct hkgVdbWidgetManager
{
    private long field_0;
}

/// <summary>
/// 176 bytes.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 176)]
internal unsafe struct hkgViewport
{
    private long field_0;
}

/// <summary>
/// Size 0x15E8 makes this 5608 bytes; the nested TrackTouch is 40.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x15E8)]
internal unsafe struct hkgWindow
{
    private long field_0;

    [CLSCompliantAttribute(false)]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    public unsafe struct TrackTouch
    {
        private int field_0;
    }
}

/// <summary>
/// Size 0x1660 is 5728 bytes, 120 more than hkgWindow.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x1660)]
internal unsafe struct hkgWindowDX11Base
{
    private long field_0;
}

/// <summary>
/// Size 0x1818 is 6168 bytes; the nested RenderTarget is 72.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 0x1818)]
internal unsafe struct hkgWindowWpf
{
    private long field_0;

    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    internal unsafe struct RenderTarget
    {
        private long field_0;
    }
}

/// <summary>
/// Matches the Win32 MONITORINFO size: a 4-byte cbSize, two 16-byte RECTs and a 4-byte dwFlags
/// total 40.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal unsafe struct tagMONITORINFO
{
    private int field_0;
}

/// <summary>
/// Matches the Win32 POINT layout of two 32-bit coordinates, 8 bytes in all.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal unsafe struct tagPOINT
{
    private int field_0;
}

/// <summary>
/// UnsafeValueType tells the runtime the type holds an unmanaged buffer that may overflow, so
/// locals of it get buffer-overrun checks; 16 bytes matches a Win32 RECT's four 32-bit edges.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
[UnsafeValueType]
internal unsafe struct tagRECT
{
    private int field_0;
}
