/*
 * Builds and keeps a local project card from web `Project` responses, then works out which 3D
 * models and room packages it can open and describes how a launch is requested. `ApplyWebModel` is
 * the entry point for server data. It skips responses whose content hash matches the last one for
 * the same project, merges model-only responses into an existing card, and otherwise rebuilds
 * names, tags, lists and counters. Every change bumps `Revision` and raises `Changed`, so
 * listeners can tell fresh state from stale. Model sources are gathered from the remote model,
 * then from JSON in the project's additional data, and from attachments only when the project data
 * yields none. The launch types carry parsed commands, their errors and gallery items, and copy
 * them deeply so that requests don't share lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using WebModels;

/// <summary>
/// Card state is held in public fields so Unity and the web layer can fill it directly;
/// `ApplyWebModel` and the setters are what raise change notifications.
/// </summary>
[Serializable]
public class ProjectDescription
{
    /// <summary>
    /// `ApplyWebModel` compares this ordinally with the incoming project ID to decide whether a
    /// response describes the same project or a new one.
    /// </summary>
    public string ProjectID;

    public string MainTag;

    public string AuthorNameRu;
    public string AuthorNameEn;

    public string CoauthorsNameRu;
    public string CoauthorsNameEn;

    public string ProjectTitleRu;
    public string ProjectTitleEn;

    public string ThumbnailUrl;
    /// <summary>
    /// This sprite is owned by the card: `SetThumbnail` destroys the sprite it replaces, together
    /// with that sprite's texture.
    /// </summary>
    public Sprite Thumbnail;
    public string PortfolioLink;

    // Все сборки, предоставленные для сцены и доступные к загрузке для данного проекта
    public List<DownloadRoomUrl> BundleURLs;

    public string ModelFileUrl;
    public string ModelFileName;
    public int ModelFormat;
    public string ModelPreviewUrl;

    public string DescriptionRu;
    public string DescriptionEn;
    /// <summary>
    /// Both tag lists are created here because `ApplyWebModel` clears them without a null check
    /// before refilling them.
    /// </summary>
    public List<string> TagsRu = new List<string>();
    public List<string> TagsEn = new List<string>();

    public int LikeCount;
    public int ViewsCount;
    public int RoomsOpened;

    /// <summary>
    /// These two lists are replaced wholesale by the incoming lists on a full apply, and a missing
    /// list becomes a new empty one.
    /// </summary>
    public List<Attachment> Attachments = new List<Attachment>();
    public List<string> AdditionalDataItems = new List<string>();

    /// <summary>
    /// Mirrors one entry of a JSON `items` array for `JsonUtility`, so field names must match the
    /// JSON keys exactly.
    /// </summary>
    [Serializable]
    private class ProjectGalleryItemPayload
    {
        public string id;
        public string remoteUrl;
        public string localFallbackPath;
    }

    /// <summary>
    /// `JsonUtility` target for one string in `AdditionalDataItems`; either an `items` array or a
    /// single `galleryId`/`galleryPath` pair declares models.
    /// </summary>
    [Serializable]
    private class ProjectAdditionalDataPayload
    {
        public string kind;
        public string mode;
        public bool hasModelGallery;
        public string galleryId;
        public string galleryPath;
        public ProjectGalleryItemPayload[] items;
    }

    /// <summary>
    /// `JsonUtility` target for an attachment's `additionalData`; both `gallery` and `isGallery`
    /// are accepted as the gallery flag.
    /// </summary>
    [Serializable]
    private class AttachmentAdditionalDataPayload
    {
        public string kind;
        public string mode;
        public string modelId;
        public string modelPath;
        public bool gallery;
        public bool isGallery;
        public string localFallbackPath;
        public string remoteUrl;
    }

    public bool IsAdultProject;
    /// <summary>
    /// Set only by `SetThumbnail`, and nothing in this class resets it to false.
    /// </summary>
    public bool IsThumbnailLoaded;

    /// <summary>
    /// Raised by `TouchChanged` and by `SetThumbnail`, each time after `Revision` has been
    /// incremented.
    /// </summary>
    public event Action<ProjectDescription> Changed;
    public event Action<ProjectDescription> ThumbnailLoaded;

    public bool HasRemoteModel => !string.IsNullOrWhiteSpace(ModelFileUrl);
    /// <summary>
    /// True after the thumbnail address changes while a sprite is still shown; `SetThumbnail`
    /// clears it.
    /// </summary>
    public bool ThumbnailStale { get; private set; }
    /// <summary>
    /// True when there is no sprite or the shown one belongs to an older address, so the old
    /// picture can stay visible until a replacement arrives.
    /// </summary>
    public bool NeedsThumbnail => Thumbnail == null || ThumbnailStale;
    /// <summary>
    /// Grows by one on every `TouchChanged` and every `SetThumbnail`, so a listener can compare the
    /// value it saw last against the current one.
    /// </summary>
    public int Revision { get; private set; }

    /// <summary>
    /// Any usable room package counts here, whether or not it matches the running platform.
    /// </summary>
    public bool IsWorld => HasAnyRoomPackages();

    /// <summary>
    /// Uses the chosen language's names, trims them and drops an empty side. For example, author
    /// "Ann " with coauthors "Bob, Eve" gives "Ann, Bob, Eve", and a blank author gives just "Bob,
    /// Eve".
    /// </summary>
    public string GetAllAuthorsDisplayName(bool isEnglish)
    {
        string author = (isEnglish ? AuthorNameEn : AuthorNameRu) ?? "";
        string coauthors = (isEnglish ? CoauthorsNameEn : CoauthorsNameRu) ?? "";

        author = author.Trim();
        coauthors = coauthors.Trim();

        if (string.IsNullOrWhiteSpace(author)) return coauthors;
        if (string.IsNullOrWhiteSpace(coauthors)) return author;

        // Формат в карточке: "Author, Coauthors"
        return author + ", " + coauthors;
    }

    /// <summary>
    /// Ignores a null model. It returns early when the hash is unchanged for the same project, and
    /// merges only model fields for a model-only response about a project already filled. Otherwise
    /// it rebuilds every field from the response and raises `Changed` once at the end.
    /// </summary>
    public void ApplyWebModel(global::WebModels.Project projectModel)
    {
        if (projectModel == null)
            return;

        var incomingHash = ComputeWebHash(projectModel);
        // Two null IDs count as equal here, so a blank card fed a response with no ID is treated
        // as the same project.
        bool sameProject = string.Equals(ProjectID, projectModel.projectId, StringComparison.Ordinal);

        var prevLikes = LikeCount;
        var prevViews = ViewsCount;

        // A stored hash of zero means nothing has been applied yet, so the first response is never
        // skipped.
        bool hashChanged = _lastWebHash == 0 || incomingHash != _lastWebHash;

        if (!hashChanged && sameProject)
            return;

        // The hash is stored before the partial-response branch, so a model-only response becomes
        // the baseline for the next comparison.
        _lastWebHash = incomingHash;

        // A response with a model but neither room URLs nor attachments is taken to be a
        // model-only reply rather than a full project row.
        bool isPartialModelResponse =
            projectModel.downloadRoomUrl == null &&
            projectModel.attachments == null &&
            projectModel.model != null;

        // Without an earlier full row for this same project, a model-only reply falls through to
        // the full rebuild below, which empties the room, attachment and additional-data lists.
        if (isPartialModelResponse && _hasProjectRow && sameProject)
        {
            ApplyModelFields(projectModel);
            TouchChanged();
            return;
        }

        // Recorded only for full rows, so later model-only replies for this project can take the
        // merge path above.
        if (!isPartialModelResponse)
            _hasProjectRow = true;

        ProjectID = projectModel.projectId;
        AuthorNameEn = GetProjectAuthorName(projectModel, "en");
        AuthorNameRu = GetProjectAuthorName(projectModel, "ru");
        var coauthorsEn = GetProjectCoauthorsNamesArray(projectModel, "en");
        var coauthorsRu = GetProjectCoauthorsNamesArray(projectModel, "ru");

        // Blank coauthor slots are skipped in the join, so `["A", "", "B"]` becomes "A, B", and a
        // missing coauthor list becomes "".
        CoauthorsNameEn = coauthorsEn != null ? string.Join(", ", coauthorsEn.Where(s => !string.IsNullOrWhiteSpace(s))) : "";
        CoauthorsNameRu = coauthorsRu != null ? string.Join(", ", coauthorsRu.Where(s => !string.IsNullOrWhiteSpace(s))) : "";

        ProjectTitleEn = GetProjectName(projectModel, "en");
        ProjectTitleRu = GetProjectName(projectModel, "ru");
        PortfolioLink = projectModel.projectUrl;

        BundleURLs = projectModel.downloadRoomUrl ?? new List<DownloadRoomUrl>();
        Attachments = projectModel.attachments ?? new List<Attachment>();
        AdditionalDataItems = projectModel.additionalData ?? new List<string>();

        // Model fields are overwritten only when the response has a non-blank model download URL,
        // so a response without one keeps the previous model.
        ApplyModelFields(projectModel);

        // A zero count in a response about the same project keeps the earlier positive value, so a
        // response that omits counters doesn't reset them.
        LikeCount = PreserveExistingCountWhenMissing(sameProject, prevLikes, projectModel.likesCount);
        ViewsCount = PreserveExistingCountWhenMissing(sameProject, prevViews, projectModel.viewsCount);

        // A blank image address keeps the current address and sprite. A different address is
        // stored, and if a sprite is already shown it is marked stale rather than cleared, which
        // makes `NeedsThumbnail` true.
        var incomingThumb = projectModel.imgUrl;
        if (string.IsNullOrWhiteSpace(incomingThumb))
        {
            if (!string.IsNullOrWhiteSpace(ThumbnailUrl))
                Debug.Log($"[Thumbs] {ProjectID}: answer without an image address - keeping the current picture");
        }
        else if (!string.Equals(ThumbnailUrl, incomingThumb, StringComparison.Ordinal))
        {
            ThumbnailUrl = incomingThumb;
            if (Thumbnail != null)
            {
                ThumbnailStale = true;
                Debug.Log($"[Thumbs] {ProjectID}: image address changed - keeping the old picture until the new one loads");
            }
        }

        // Tags are rebuilt from scratch on each full apply, so tags removed on the server
        // disappear here too.
        TagsRu.Clear();
        TagsEn.Clear();

        if (projectModel.tags != null)
        {
            foreach (var t in projectModel.tags)
            {
                if (t == null || string.IsNullOrWhiteSpace(t.name))
                    continue;

                // Only tags whose language is "ru" (any case) go to the Russian list; every other
                // language, including a null one, goes to the English list.
                if (string.Equals(t.lang, "ru", StringComparison.OrdinalIgnoreCase))
                    TagsRu.Add(t.name);
                else
                    TagsEn.Add(t.name);
            }
        }

        // Each description is the tag list with one tag per line, each line ending in a newline.
        // For example, tags "art" and "3d" give "art\n3d\n" (the newline being
        // `Environment.NewLine`).
        var ruBuilder = new StringBuilder();
        for (int i = 0; i < TagsRu.Count; i++)
            ruBuilder.AppendLine(TagsRu[i]);

        var enBuilder = new StringBuilder();
        for (int i = 0; i < TagsEn.Count; i++)
            enBuilder.AppendLine(TagsEn[i]);

        DescriptionRu = ruBuilder.ToString();
        DescriptionEn = enBuilder.ToString();

        IsAdultProject = projectModel.isAgeRestricted;

        TouchChanged();
    }

    /// <summary>
    /// A missing preview sets the preview URL to null, but only when a model with a download URL is
    /// present; otherwise all four fields keep their values.
    /// </summary>
    private void ApplyModelFields(global::WebModels.Project projectModel)
    {
        if (projectModel.model != null && !string.IsNullOrWhiteSpace(projectModel.model.downloadURL))
        {
            ModelFileUrl    = projectModel.model.downloadURL;
            ModelFileName   = projectModel.model.fileName;
            ModelFormat     = projectModel.model.format;
            ModelPreviewUrl = projectModel.preview != null ? projectModel.preview.downloadURL : null;
        }
    }

    /// <summary>
    /// Keeps the earlier value only for the same project, with a positive earlier value and an
    /// incoming zero. For example, same project with 12 then 0 gives 12, 12 then 5 gives 5, and
    /// another project with 0 gives 0.
    /// </summary>
    private static int PreserveExistingCountWhenMissing(bool sameProject, int previousValue, int incomingValue)
    {
        if (!sameProject || previousValue <= 0 || incomingValue != 0)
            return incomingValue;
        return previousValue;
    }

    /// <summary>
    /// Zero means no response has been applied yet, as checked in `ApplyWebModel`.
    /// </summary>
    private int _lastWebHash;
    /// <summary>
    /// Set once a full row has been applied; the code shown here only ever sets it to true.
    /// </summary>
    private bool _hasProjectRow;

    /// <summary>
    /// Folds the fields that decide whether a response is new into one `System.HashCode`. That hash
    /// is seeded per process, so values are comparable only within one run. Nulls are hashed as
    /// empty strings and null list entries are skipped. A change only in fields not added here,
    /// such as the preview or the model format, looks unchanged for the same project.
    /// </summary>
    private int ComputeWebHash(global::WebModels.Project p)
    {
        var hc = new System.HashCode();

        hc.Add(p.projectId ?? "");
        hc.Add(p.likesCount);
        hc.Add(p.viewsCount);
        hc.Add(p.imgUrl ?? "");
        hc.Add(p.projectUrl ?? "");
        hc.Add(p.published);
        hc.Add(p.publishedDate ?? "");
        hc.Add(p.isAgeRestricted);

        // A missing model and a model with a null URL or file name add the same empty strings.
        hc.Add(p.model == null ? "" : (p.model.downloadURL ?? ""));
        hc.Add(p.model == null ? "" : (p.model.fileName ?? ""));

        if (p.downloadRoomUrl != null)
        {
            for (int i = 0; i < p.downloadRoomUrl.Count; i++)
            {
                var it = p.downloadRoomUrl[i];
                if (it == null) continue;
                hc.Add(it.platform);
                hc.Add(it.downloadURL ?? "");
                hc.Add(it.fileSize);
                hc.Add(it.additionalData ?? "");
            }
        }

        if (p.title != null)
        {
            for (int i = 0; i < p.title.Count; i++)
            {
                var t = p.title[i];
                if (t == null) continue;
                hc.Add(t.lang ?? "");
                hc.Add(t.name ?? "");
            }
        }

        if (p.author != null)
        {
            for (int i = 0; i < p.author.Count; i++)
            {
                var a = p.author[i];
                if (a == null) continue;
                hc.Add(a.lang ?? "");
                hc.Add(a.name ?? "");
            }
        }

        // Coauthor names are hashed as one flat sequence across all groups, in their list order.
        if (p.coAuthor != null)
        {
            for (int i = 0; i < p.coAuthor.Count; i++)
            {
                var co = p.coAuthor[i];
                if (co == null || co.authors == null) continue;
                for (int k = 0; k < co.authors.Count; k++)
                {
                    var a = co.authors[k];
                    if (a == null) continue;
                    hc.Add(a.lang ?? "");
                    hc.Add(a.name ?? "");
                }
            }
        }

        if (p.tags != null)
        {
            for (int i = 0; i < p.tags.Count; i++)
            {
                var t = p.tags[i];
                if (t == null) continue;
                hc.Add(t.lang ?? "");
                hc.Add(t.name ?? "");
            }
        }

        if (p.attachments != null)
        {
            for (int i = 0; i < p.attachments.Count; i++)
            {
                var a = p.attachments[i];
                if (a == null) continue;
                hc.Add(a.platform);
                hc.Add(a.downloadURL ?? "");
                hc.Add(a.fileSize);
                hc.Add(a.contentType ?? "");
                hc.Add(a.additionalData ?? "");
            }
        }

        if (p.additionalData != null)
        {
            for (int i = 0; i < p.additionalData.Count; i++)
                hc.Add(p.additionalData[i] ?? "");
        }

        return hc.ToHashCode();
    }

    /// <summary>
    /// Routes through `TouchChanged` so setting the main tag bumps `Revision` and notifies
    /// listeners like any other change.
    /// </summary>
    public void SetMainTag(string mainTag)
    {
        MainTag = mainTag;
        TouchChanged();
    }

    /// <summary>
    /// Swaps in the new sprite, clears the stale flag and raises both events before destroying the
    /// previous sprite. Listeners therefore see the new picture while the old one still exists, and
    /// passing the current sprite again destroys nothing.
    /// </summary>
    public void SetThumbnail(Sprite sprite)
    {
        var old = Thumbnail;
        Thumbnail = sprite;
        ThumbnailStale = false;
        Revision++;
        IsThumbnailLoaded = true;
        ThumbnailLoaded?.Invoke(this);
        Changed?.Invoke(this);
        DestroyThumbnailSprite(old, sprite);
    }

    /// <summary>
    /// Destroys the old sprite and then its texture. Unity's `Object.Destroy` takes effect at the
    /// end of the current frame.
    /// </summary>
    private static void DestroyThumbnailSprite(Sprite old, Sprite keep)
    {
        if (old == null || ReferenceEquals(old, keep))
            return;
        var tex = old.texture;
        UnityEngine.Object.Destroy(old);
        if (tex != null)
            UnityEngine.Object.Destroy(tex);
    }

    /// <summary>
    /// The single place where most edits bump `Revision` and raise `Changed`; `SetThumbnail` does
    /// the same itself.
    /// </summary>
    public void TouchChanged()
    {
        Revision++;
        Changed?.Invoke(this);
    }

    /// <summary>
    /// Drops every subscriber to both events, so earlier listeners no longer receive notifications.
    /// </summary>
    public void ClearEvents()
    {
        Changed = null;
        ThumbnailLoaded = null;
    }

    // Проверка: есть ли хоть один пакет для сцены по платформе
    public bool HasAnyRoomPackages()
    {
        if (BundleURLs == null || BundleURLs.Count == 0)
            return false;

        for (int i = 0; i < BundleURLs.Count; i++)
        {
            var item = BundleURLs[i];
            if (item == null) continue;

            if (item.platform != 0 &&
                !string.IsNullOrWhiteSpace(item.downloadURL))
            {
                return true;
            }
        }

        return false;
    }

    // Собираем ссылку для нужной платформы
    public bool HasRoomPackageForCurrentPlatform()
    {
        var downloadInfo = GetDownloadURLForCurrentPlatform();
        return downloadInfo != null && !string.IsNullOrWhiteSpace(downloadInfo.downloadURL);
    }

    /// <summary>
    /// True when at least one model source is found, whether from the remote model, the project
    /// data or the attachments.
    /// </summary>
    public bool HasModelGallery()
    {
        return TryGetModelGalleryItems(out var items) && items.Count > 0;
    }

    public bool CanOpenModels()
    {
        return HasModelGallery();
    }

    /// <summary>
    /// Always returns a new list. The project's own remote model comes first; for example, with no
    /// file name and ProjectID "p1" its Id is "model:p1". Project-declared items follow, and
    /// attachment-derived items are used only when the project data yields none.
    /// </summary>
    public bool TryGetModelGalleryItems(out List<ModelGalleryItemSource> items)
    {
        items = new List<ModelGalleryItemSource>();

        if (HasRemoteModel)
        {
            items.Add(new ModelGalleryItemSource
            {
                Id = string.IsNullOrWhiteSpace(ModelFileName) ? "model:" + ProjectID : ModelFileName,
                RemoteUrl = ModelFileUrl,
                FileName = ModelFileName
            });
        }

        if (TryGetProjectDeclaredGalleryItems(out var projectItems) && projectItems.Count > 0)
        {
            items.AddRange(projectItems);
        }
        else if (TryGetAttachmentDeclaredGalleryItems(out var attachmentItems) && attachmentItems.Count > 0)
        {
            items.AddRange(attachmentItems);
        }

        return items.Count > 0;
    }

    /// <summary>
    /// Fails with a null request when no model sources are found. Otherwise the request lists
    /// copies of each non-null item, so later edits to the request don't touch this card's sources.
    /// </summary>
    public bool TryBuildDeclaredGalleryRequest(
        out ModelOpenRequest request,
        GalleryLoadingMode galleryLoadingMode = GalleryLoadingMode.LoadOnDemand,
        bool preferLocalFallbacksForTesting = true)
    {
        request = null;
        if (!TryGetModelGalleryItems(out var items) || items == null || items.Count == 0)
        {
            return false;
        }

        request = new ModelOpenRequest
        {
            ProjectId = ProjectID,
            ProjectTitleRu = ProjectTitleRu,
            ProjectTitleEn = ProjectTitleEn,
            ProjectLink = PortfolioLink,
            OpenGallery = true,
            SourceKind = ModelSourceKind.DeclaredInProject,
            MenuMode = ModelSceneMenuMode.Full,
            GalleryLoadingMode = galleryLoadingMode,
            PreferLocalFallbacksForTesting = preferLocalFallbacksForTesting,
            GalleryItems = new List<ModelGalleryItemSource>(),
        };

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item != null)
                request.GalleryItems.Add(item.Clone());
        }

        return true;
    }

    // Старый helper для формирования URL скачивания под платформу
    public global::WebModels.DownloadRoomUrl GetDownloadURLForCurrentPlatform()
    {
        global::WebModels.DownloadRoomUrl result = null;
        int platformId = -1;

        if (BundleURLs != null && BundleURLs.Count > 0)
        {
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.WindowsPlayer: platformId = 1; break;
                case UnityEngine.RuntimePlatform.OSXPlayer:     platformId = 2; break;
                case UnityEngine.RuntimePlatform.Android:       platformId = 3; break;
                default:                                        platformId = -1; break;
            }

            if (platformId != -1)
            {
                result = BundleURLs.FirstOrDefault(t => t != null && t.platform == platformId);
            }
        }

        return result;
    }

    /// <summary>
    /// Reads each `AdditionalDataItems` string as JSON and skips blank or unparseable entries. A
    /// non-empty `items` array wins for that entry; otherwise a single `galleryPath` is used. Every
    /// source must end in .fbx, .glb or .gltf on its remote or local path.
    /// </summary>
    private bool TryGetProjectDeclaredGalleryItems(out List<ModelGalleryItemSource> items)
    {
        items = new List<ModelGalleryItemSource>();

        if (AdditionalDataItems == null || AdditionalDataItems.Count == 0)
            return false;

        for (int i = 0; i < AdditionalDataItems.Count; i++)
        {
            string raw = AdditionalDataItems[i];
            if (string.IsNullOrWhiteSpace(raw))
                continue;

            if (!TryParseProjectAdditionalData(raw, out var payload) || payload == null)
                continue;

            if (payload.items != null && payload.items.Length > 0)
            {
                for (int j = 0; j < payload.items.Length; j++)
                {
                    var item = payload.items[j];
                    if (item == null)
                        continue;

                    if (string.IsNullOrWhiteSpace(item.remoteUrl) && string.IsNullOrWhiteSpace(item.localFallbackPath))
                        continue;

                    if (!IsSupportedDeclaredModelSource(item.remoteUrl, item.localFallbackPath))
                        continue;

                    items.Add(new ModelGalleryItemSource
                    {
                        Id = item.id,
                        RemoteUrl = item.remoteUrl,
                        LocalFallbackPath = item.localFallbackPath
                    });
                }
            }
            else if (ProjectDataSuggestsGallery(payload, raw) &&
                     !string.IsNullOrWhiteSpace(payload.galleryPath) &&
                     IsSupportedDeclaredModelSource(payload.galleryPath, null))
            {
                items.Add(new ModelGalleryItemSource
                {
                    Id = payload.galleryId,
                    RemoteUrl = payload.galleryPath
                });
            }
        }

        return items.Count > 0;
    }

    /// <summary>
    /// Chooses the remote source in this order: payload `remoteUrl`, then the attachment's
    /// `downloadURL`, then payload `modelPath`, which is used only while the remote source is still
    /// blank. For example, a blank `downloadURL` with `modelPath` "m.glb" yields remote "m.glb".
    /// </summary>
    private bool TryGetAttachmentDeclaredGalleryItems(out List<ModelGalleryItemSource> items)
    {
        items = new List<ModelGalleryItemSource>();

        if (Attachments == null || Attachments.Count == 0)
            return false;

        for (int i = 0; i < Attachments.Count; i++)
        {
            var attachment = Attachments[i];
            if (attachment == null || !AttachmentSuggestsModel(attachment))
                continue;

            string id = null;
            string remote = attachment.downloadURL;
            string local = null;

            if (TryParseAttachmentAdditionalData(attachment.additionalData, out var payload) && payload != null)
            {
                id = payload.modelId;
                if (!string.IsNullOrWhiteSpace(payload.remoteUrl))
                    remote = payload.remoteUrl;
                if (!string.IsNullOrWhiteSpace(payload.localFallbackPath))
                    local = payload.localFallbackPath;
                if (!string.IsNullOrWhiteSpace(payload.modelPath) && string.IsNullOrWhiteSpace(remote))
                    remote = payload.modelPath;
            }

            if (string.IsNullOrWhiteSpace(remote) && string.IsNullOrWhiteSpace(local))
                continue;

            if (IsSupportedDeclaredModelSource(remote, local))
            {
                items.Add(new ModelGalleryItemSource
                {
                    Id = id,
                    RemoteUrl = remote,
                    LocalFallbackPath = local
                });
            }
        }

        return items.Count > 0;
    }

    /// <summary>
    /// An attachment counts as a model if its content type mentions "model" or its parsed data
    /// hints at one; raw text is scanned only when the data doesn't parse.
    /// </summary>
    private bool AttachmentSuggestsModel(Attachment attachment)
    {
        if (attachment == null)
            return false;

        if (ContentTypeSuggestsModel(attachment.contentType))
            return true;

        if (TryParseAttachmentAdditionalData(attachment.additionalData, out var payload) && payload != null)
        {
            if (AttachmentDataSuggestsModel(payload, attachment.additionalData))
                return true;
        }
        else if (StringSuggestsModelGallery(attachment.additionalData))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// `JsonUtility` throws on malformed JSON; the catch turns that into a false result with a null
    /// payload.
    /// </summary>
    private bool TryParseProjectAdditionalData(string raw, out ProjectAdditionalDataPayload payload)
    {
        payload = null;
        if (string.IsNullOrWhiteSpace(raw))
            return false;

        try
        {
            payload = JsonUtility.FromJson<ProjectAdditionalDataPayload>(raw);
            return payload != null;
        }
        catch
        {
            return false;
        }
    }

    private bool TryParseAttachmentAdditionalData(string raw, out AttachmentAdditionalDataPayload payload)
    {
        payload = null;
        if (string.IsNullOrWhiteSpace(raw))
            return false;

        try
        {
            payload = JsonUtility.FromJson<AttachmentAdditionalDataPayload>(raw);
            return payload != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Any single hint is enough: the gallery flag, "model" inside kind or mode (so "models"
    /// matches too), a gallery ID or path, or a non-empty item list. The raw-text scan is the last
    /// resort.
    /// </summary>
    private bool ProjectDataSuggestsGallery(ProjectAdditionalDataPayload payload, string raw)
    {
        if (payload == null)
            return false;

        if (payload.hasModelGallery)
            return true;

        if (!string.IsNullOrWhiteSpace(payload.kind) &&
            payload.kind.IndexOf("model", StringComparison.OrdinalIgnoreCase) >= 0)
            return true;

        if (!string.IsNullOrWhiteSpace(payload.mode) &&
            payload.mode.IndexOf("model", StringComparison.OrdinalIgnoreCase) >= 0)
            return true;

        if (!string.IsNullOrWhiteSpace(payload.galleryId))
            return true;

        if (!string.IsNullOrWhiteSpace(payload.galleryPath))
            return true;

        if (payload.items != null && payload.items.Length > 0)
            return true;

        return StringSuggestsModelGallery(raw);
    }

    /// <summary>
    /// Like the project check, but a non-blank model ID, model path or remote URL on its own is
    /// also enough to count as a model.
    /// </summary>
    private bool AttachmentDataSuggestsModel(AttachmentAdditionalDataPayload payload, string raw)
    {
        if (payload == null)
            return false;

        if (payload.gallery || payload.isGallery)
            return true;

        if (!string.IsNullOrWhiteSpace(payload.kind) &&
            payload.kind.IndexOf("model", StringComparison.OrdinalIgnoreCase) >= 0)
            return true;

        if (!string.IsNullOrWhiteSpace(payload.mode) &&
            payload.mode.IndexOf("model", StringComparison.OrdinalIgnoreCase) >= 0)
            return true;

        if (!string.IsNullOrWhiteSpace(payload.modelId))
            return true;

        if (!string.IsNullOrWhiteSpace(payload.modelPath))
            return true;

        if (!string.IsNullOrWhiteSpace(payload.remoteUrl))
            return true;

        return StringSuggestsModelGallery(raw);
    }

    /// <summary>
    /// A case-insensitive substring scan. The quoted patterns allow only zero or one space after
    /// the colon, so `"mode" :"models"` would not match.
    /// </summary>
    private bool StringSuggestsModelGallery(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return false;

        string value = raw.ToLowerInvariant();
        return value.Contains("modelgallery") ||
               value.Contains("modelsgallery") ||
               value.Contains("\"mode\":\"models\"") ||
               value.Contains("\"mode\": \"models\"") ||
               value.Contains("\"kind\":\"model\"") ||
               value.Contains("\"kind\": \"model\"") ||
               value.Contains("hasmodelgallery");
    }

    /// <summary>
    /// For example, "model/gltf-binary" matches, because any content type containing "model" is
    /// accepted.
    /// </summary>
    private bool ContentTypeSuggestsModel(string contentType)
    {
        if (string.IsNullOrWhiteSpace(contentType))
            return false;

        string value = contentType.ToLowerInvariant();
        return value.Contains("model");
    }

    private bool IsSupportedDeclaredModelSource(string remoteUrl, string localFallbackPath)
    {
        return IsSupportedModelPath(remoteUrl) || IsSupportedModelPath(localFallbackPath);
    }

    /// <summary>
    /// Cuts off the query and then the fragment before checking the extension case-insensitively.
    /// For example, "a.GLB?t=1#v" becomes "a.GLB" and is accepted.
    /// </summary>
    private bool IsSupportedModelPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        string value = path.Trim();
        int q = value.IndexOf('?');
        if (q >= 0)
            value = value.Substring(0, q);

        int h = value.IndexOf('#');
        if (h >= 0)
            value = value.Substring(0, h);

        return value.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase) ||
               value.EndsWith(".glb", StringComparison.OrdinalIgnoreCase) ||
               value.EndsWith(".gltf", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Looks for a title in the requested language and falls back to the first title's name when it
    /// is missing or blank; that first name may itself be blank.
    /// </summary>
    private string GetProjectName(WebModels.Project project, string lang)
    {
        if (project == null || project.title == null || project.title.Count == 0)
            return "";

        var item = project.title.Find(x => x != null && string.Equals(x.lang, lang, StringComparison.OrdinalIgnoreCase));
        // Если не нашли нужный язык, берём первый доступный
        if (item == null || string.IsNullOrWhiteSpace(item.name))
            return project.title[0].name;

        return item.name;
    }

    /// <summary>
    /// Uses the same language lookup and first-entry fallback as `GetProjectName`, applied to the
    /// author list.
    /// </summary>
    private string GetProjectAuthorName(WebModels.Project project, string lang)
    {
        if (project == null || project.author == null || project.author.Count == 0)
            return "";

        var item = project.author.Find(x => x != null && string.Equals(x.lang, lang, StringComparison.OrdinalIgnoreCase));
        // Если не нашли нужный язык, берём первый доступный
        if (item == null || string.IsNullOrWhiteSpace(item.name))
            return project.author[0].name;

        return item.name;
    }

    /// <summary>
    /// Returns one slot per coauthor group, with "" for null or empty groups. `ApplyWebModel` later
    /// drops those blank slots when it joins the names.
    /// </summary>
    private string[] GetProjectCoauthorsNamesArray(WebModels.Project project, string lang)
    {
        if (project == null)
            return null;

        if (project.coAuthor == null || project.coAuthor.Count == 0)
            return null;

        var result = new string[project.coAuthor.Count];

        for (int index = 0; index < project.coAuthor.Count; index++)
        {
            var coAuthor = project.coAuthor[index];
            if (coAuthor == null || coAuthor.authors == null || coAuthor.authors.Count == 0)
            {
                result[index] = "";
                continue;
            }

            var item = coAuthor.authors.Find(x => x != null && string.Equals(x.lang, lang, StringComparison.OrdinalIgnoreCase));
            var fallback = coAuthor.authors[0];
            var value = (item != null && !string.IsNullOrWhiteSpace(item.name)) ? item.name : (fallback != null ? fallback.name : "");
            result[index] = value ?? "";
        }

        return result;
    }
}

/// <summary>
/// Минимальная модель ошибки запуска проекта из ленты.
/// </summary>
[Serializable]
public class ProjectLaunchIssue
{
    public ProjectLaunchIssueType Type;
    public string Detail;

    public ProjectLaunchIssue(ProjectLaunchIssueType type, string detail = null)
    {
        Type = type;
        Detail = detail;
    }
}

/// <summary>
/// Результат разбора входящей команды. Содержит готовую команду и список ошибок для фоллбэка.
/// </summary>
[Serializable]
public class ProjectLaunchParseResult
{
    public ProjectLaunchCommand Command;
    public bool DebugLaunchOutput;
    public bool FallbackToHub;

    /// <summary>
    /// A parse counts as successful only when a command was built and no issue was recorded; a
    /// command with any issue still fails.
    /// </summary>
    public bool Success
    {
        get { return Command != null && Issues.Count == 0; }
    }

    public List<ProjectLaunchIssue> Issues = new List<ProjectLaunchIssue>();

    public void AddIssue(ProjectLaunchIssueType type, string detail = null)
    {
        Issues.Add(new ProjectLaunchIssue(type, detail));
    }
}

/// <summary>
/// Описание источника модели для будущей галереи.
/// </summary>
[Serializable]
public class ModelGalleryItemSource
{
    public string Id;
    public string RemoteUrl;
    public string LocalFallbackPath;
    public string FileName;

    /// <summary>
    /// Copies the four string references, so the copy and the original share no list and can be
    /// changed independently.
    /// </summary>
    public ModelGalleryItemSource Clone()
    {
        return new ModelGalleryItemSource
        {
            Id = Id,
            RemoteUrl = RemoteUrl,
            LocalFallbackPath = LocalFallbackPath,
            FileName = FileName
        };
    }
}

/// <summary>
/// Единый контракт запуска проекта/модели, независимый от источника событий.
/// </summary>
[Serializable]
public class ProjectLaunchCommand
{
    /// <summary>
    /// The nullable tuning fields default to null, which keeps "not given" distinct from false or
    /// zero.
    /// </summary>
    public string ProjectId;
    public ProjectLaunchMode Mode;
    public ClientRuntimeMode RuntimeMode;
    public string ModelId;
    public string ModelPath;
    public List<ModelGalleryItemSource> GalleryItems = new List<ModelGalleryItemSource>();
    public bool IsExternal;
    public ModelSceneMenuMode MenuMode;
    public GalleryLoadingMode GalleryLoadingMode;
    public ModelViewerLaunchQuality Quality;
    public ModelViewerCameraMode CameraMode;
    public Nullable<bool> AutoRotate = null;
    public Nullable<float> AutoRotateSpeed = null;
    public ModelViewerBackgroundMode Background;
    public string BackgroundColor;
    public Nullable<float> BackgroundIntensity = null;
    public string LightColor;
    public Nullable<float> LightIntensity = null;
    public bool PreferLocalFallbacksForTesting = true;
    public bool DebugLaunchOutput;
    public bool FallbackToHub;
    public bool OpenEditor;
    public Nullable<bool> ShowReturnToHub = null;
    public SessionKind SessionKind;

    /// <summary>
    /// Copies scalar settings as they are and rebuilds `GalleryItems` from item clones. A null list
    /// becomes empty and null entries are dropped.
    /// </summary>
    public ProjectLaunchCommand Clone()
    {
        var clone = new ProjectLaunchCommand
        {
            ProjectId = ProjectId,
            Mode = Mode,
            RuntimeMode = RuntimeMode,
            ModelId = ModelId,
            ModelPath = ModelPath,
            IsExternal = IsExternal,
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
            ShowReturnToHub = ShowReturnToHub,
            SessionKind = SessionKind,
            GalleryItems = new List<ModelGalleryItemSource>(),
        };

        if (GalleryItems != null)
        {
            for (int i = 0; i < GalleryItems.Count; i++)
            {
                var item = GalleryItems[i];
                if (item != null)
                    clone.GalleryItems.Add(item.Clone());
            }
        }

        return clone;
    }

    /// <summary>
    /// Resolves tuning from three layers (empty defaults, platform overrides, this command) and
    /// applies it to the request. `ShowReturnToHub` and `SessionKind` are assigned afterwards, so
    /// they win over anything `ApplyTo` set for them, and the command's own `SessionKind` field is
    /// ignored in favour of the derived one.
    /// </summary>
    public void ApplyViewerOptionsTo(ModelOpenRequest request)
    {
        if (request == null)
            return;

        LaunchResolver
            .ResolveTuning(LaunchTuning.Empty, LaunchResolver.PlatformOverrides(), LaunchTuning.FromCommand(this))
            .ApplyTo(request);
        request.ShowReturnToHub = ShowReturnToHub;
        request.SessionKind = DeriveSessionKind();
    }

    /// <summary>
    /// Classifies the command by what is inside it.
    /// </summary>
    public SessionKind DeriveSessionKind()
    {
        // Any non-blank project ID makes the session a hub session, whatever the other fields
        // hold.
        if (!string.IsNullOrWhiteSpace(ProjectId))
        {
            return SessionKind.Hub;
        }

        // The single-model test checks `ModelPath`, not `ModelId`, so a `SingleModel` command with
        // only a model ID doesn't count.
        bool hasSingleModelId = Mode == ProjectLaunchMode.SingleModel && !string.IsNullOrWhiteSpace(ModelPath);
        bool hasGalleryItems = Mode == ProjectLaunchMode.ModelsGallery
                                && GalleryItems != null && GalleryItems.Count > 0;
        bool hasEditor = OpenEditor;

        // Without a project ID, a hub session remains only when there is no model path, no gallery
        // items, no editor request and no external flag. For example, `IsExternal` alone makes the
        // session embedded.
        if (!hasSingleModelId && !hasGalleryItems && !hasEditor && !IsExternal)
        {
            return SessionKind.Hub;
        }

        return SessionKind.Embedded;
    }

    /// <summary>
    /// Builds a project-focus command with default viewer settings and no gallery items; with a
    /// non-blank project ID, `DeriveSessionKind` classifies it as hub.
    /// </summary>
    public static ProjectLaunchCommand CreateLegacy(string projectId, bool isExternal)
    {
        return new ProjectLaunchCommand
        {
            ProjectId = projectId,
            Mode = ProjectLaunchMode.LegacyProjectFocus,
            RuntimeMode = ClientRuntimeMode.Auto,
            IsExternal = isExternal,
            MenuMode = ModelSceneMenuMode.Default,
            GalleryLoadingMode = GalleryLoadingMode.LoadOnDemand,
            Quality = ModelViewerLaunchQuality.Default,
            CameraMode = ModelViewerCameraMode.Default,
            Background = ModelViewerBackgroundMode.Default,
            PreferLocalFallbacksForTesting = true,
            DebugLaunchOutput = false,
            FallbackToHub = false
        };
    }
}
