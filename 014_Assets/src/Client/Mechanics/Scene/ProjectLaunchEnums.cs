// Launch, viewer and hub enums shared by ProjectLaunchParser, ModelOpenRequest, ProjectDescription, GameGeneralConfig and the hub.
public enum ProjectLaunchMode { LegacyProjectFocus, ModelsGallery, SingleModel }
public enum ProjectLaunchIssueType { InvalidJson, UnknownClientMode, UnknownMenu, UnknownGalleryLoading, EmptyGallery, GalleryItemMissingUrl, GalleryItemInvalidUrl, UnsupportedModelExtension, ProjectNotFound, ProjectHasNoGallery }
/// <summary>
/// None is the zero value, so a ModelSourceKind field that is never set reads as None.
/// </summary>
public enum ModelSourceKind { None, DeclaredInProject, LocalFile, RemoteUrl }
/// <summary>
/// Auto is the zero value and so the default of an unset field.
/// </summary>
public enum ClientRuntimeMode { Auto, NativeFull, WebGLFull, WebGLCompact }
/// <summary>
/// In this enum and the viewer enums below, Default is the zero value, so a field that is never
/// assigned reads as Default.
/// </summary>
public enum ModelSceneMenuMode { Default, Full, Compact, Hidden }
public enum GalleryLoadingMode { LoadOnDemand, PreloadAll }
public enum ModelViewerLaunchQuality { Default, Low, Normal, High }
public enum ModelViewerCameraMode { Default, Orthographic }
public enum ModelViewerBackgroundMode { Default, Color, Skybox, Transparent }
public enum SessionKind { Hub, Embedded }
public enum ModelTestingMode { Off, Local, Web }
public enum WebGLLaunchSource { }
public enum ProjectSortType { Popularity, Likes, Views }
public enum ProjectKind { All, Projects, Models }
