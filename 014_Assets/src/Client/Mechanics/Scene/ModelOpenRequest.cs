/*
 * Carries the settings for opening the model scene as one serializable set of public fields. Clone
 * gives a copy whose gallery list can be changed without touching the source.
 */
using System.Collections.Generic;

[System.Serializable]
public class ModelOpenRequest
{
    public string ProjectId;
    public string ProjectTitleRu;
    public string ProjectTitleEn;
    public string ProjectLink;
    public string ModelId;
    public string ModelPath;
    public ModelSourceKind SourceKind;
    public ClientRuntimeMode RuntimeMode;
    public bool IsExternal;
    public bool OpenGallery;
    public ModelSceneMenuMode MenuMode;
    public GalleryLoadingMode GalleryLoadingMode;
    public ModelViewerLaunchQuality Quality;
    public ModelViewerCameraMode CameraMode;
    /// <summary>
    /// These nullable fields keep null as a state apart from false or zero, so an unset value can
    /// be told from an explicit one.
    /// </summary>
    public bool? AutoRotate;
    public float? AutoRotateSpeed;
    public ModelViewerBackgroundMode Background;
    public string BackgroundColor;
    public float? BackgroundIntensity;
    public string LightColor;
    public float? LightIntensity;
    /// <summary>
    /// Defaults to true, so a new request prefers local fallbacks unless a caller turns this off.
    /// </summary>
    public bool PreferLocalFallbacksForTesting = true;
    public bool DebugLaunchOutput;
    public bool FallbackToHub;
    public bool OpenEditor;
    public bool ShowFullLoadingScreen;
    public bool? ShowReturnToHub;
    /// <summary>
    /// Starts as an empty list, so a fresh request never has null here; a caller can still assign
    /// null, which Clone handles.
    /// </summary>
    public List<ModelGalleryItemSource> GalleryItems = new List<ModelGalleryItemSource>();

    public SessionKind SessionKind;

    public ModelOpenRequest Clone()
    {
        // Every field is copied by plain assignment except GalleryItems, which gets its own new
        // list that is filled below.
        ModelOpenRequest clone = new ModelOpenRequest
        {
            ProjectId = ProjectId,
            ProjectTitleRu = ProjectTitleRu,
            ProjectTitleEn = ProjectTitleEn,
            ProjectLink = ProjectLink,
            ModelId = ModelId,
            ModelPath = ModelPath,
            SourceKind = SourceKind,
            RuntimeMode = RuntimeMode,
            IsExternal = IsExternal,
            OpenGallery = OpenGallery,
            MenuMode = MenuMode,
            GalleryLoadingMode = GalleryLoadingMode,
            Quality = Quality,
            CameraMode = CameraMode,
            AutoRotate = AutoRotate,
            AutoRotateSpeed = AutoRotateSpeed,
            Background = Background,
            BackgroundColor = BackgroundColor,
            BackgroundIntensity = BackgroundIntensity,
            LightColor = LightColor,
            LightIntensity = LightIntensity,
            PreferLocalFallbacksForTesting = PreferLocalFallbacksForTesting,
            DebugLaunchOutput = DebugLaunchOutput,
            FallbackToHub = FallbackToHub,
            OpenEditor = OpenEditor,
            ShowFullLoadingScreen = ShowFullLoadingScreen,
            ShowReturnToHub = ShowReturnToHub,
            SessionKind = SessionKind,
            GalleryItems = new List<ModelGalleryItemSource>()
        };

        // A null source list gives the clone an empty list, and null entries are dropped, so a
        // source of [a, null, b] clones to two items, each made by item.Clone().
        if (GalleryItems != null)
        {
            for (int i = 0; i < GalleryItems.Count; i++)
            {
                ModelGalleryItemSource item = GalleryItems[i];
                if (item == null) continue;
                clone.GalleryItems.Add(item.Clone());
            }
        }

        return clone;
    }
}
