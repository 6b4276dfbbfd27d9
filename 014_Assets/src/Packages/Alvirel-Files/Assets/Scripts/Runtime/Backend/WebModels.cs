/*
 * Serializable data classes for the web backend's payloads: project listings with per-language
 * titles, authors and tags, per-platform download links and attachments, multiplayer room records,
 * and client version lists. Public fields on [Serializable] classes are what Unity's serializer
 * reads and writes, so renaming a field changes its serialized key. RoomModel is the only type
 * with behaviour: it picks the download entry that matches the running platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebModels
{
    [System.Serializable]
    public class ProjectData
    {
        public List<Project> data;
    }

    [System.Serializable]
    public class Project
    {
        public string projectId;
        /// <summary>
        /// Each entry pairs a lang code with a name, so one project can carry several localized
        /// titles. Author and TagName use the same shape.
        /// </summary>
        public List<Title> title;
        public List<Author> author;
        /// <summary>
        /// Nested two levels deep: a list of CoAuthors, each holding its own list of Author
        /// entries.
        /// </summary>
        public List<CoAuthors> coAuthor;
        public List<TagName> tags;
        public int likesCount;
        public int viewsCount;
        public string imgUrl;
        public string projectUrl;
        public bool published;
        /// <summary>
        /// Kept as a raw string and never parsed in this code.
        /// </summary>
        public string publishedDate;
        public bool isAgeRestricted;
        public List<DownloadRoomUrl> downloadRoomUrl;
        public List<Attachment> attachments;
        public string postId;
        public List<string> additionalData;
        public ModelFile model;
        public PreviewFile preview;
    }

    [System.Serializable]
    public class CoAuthors
    {
        public List<Author> authors;
    }

    [System.Serializable]
    public class DownloadRoomUrl
    {
        /// <summary>
        /// Integer platform code. RoomModel maps 1 to the Windows player, 2 to the macOS player and
        /// 3 to Android.
        /// </summary>
        public int platform;
        public string downloadURL;
        public long fileSize;
        public string additionalData;
    }

    [System.Serializable]
    public class Attachment
    {
        public int platform;
        public string downloadURL;
        public long fileSize;
        public string contentType;
        public string additionalData;                
    }

    [System.Serializable]
    public class ModelFile
    {
        public string downloadURL;
        public string fileName;
        public int format;
        public long fileSize;
        public string uploadedDate;
    }

    [System.Serializable]
    public class PreviewFile
    {
        public string downloadURL;
        public string fileName;
        public long fileSize;
        public string uploadedDate;
    }

    [System.Serializable]
    public class Title
    {
        public string lang;
        public string name;
    }

    [System.Serializable]
    public class Author
    {
        public string lang;
        public string name;
    }

    [System.Serializable]
    public class TagName
    {
        public string lang;
        public string name;
    }
}

namespace WebModels
{
    [System.Serializable]
    public class RoomModel
    {
        public string projectId;
        public string relayCode;
        public List<DownloadRoomUrl> downloadUrl;
        public string privateKey;
        public string playerName;
        public string roomName;
        public bool isPrivate;
        public int playersCount;
        public string lastUpdatedDateTime;

        /// <summary>
        /// Maps Application.platform to a code, then returns the first downloadUrl entry with that
        /// code. Example: on Android with entries of platform 1 and 3, the entry with platform 3 is
        /// returned.
        /// </summary>
        public DownloadRoomUrl GetDownloadURLForCurrentPlatform()
        {
            DownloadRoomUrl temp = null;

            // -1 matches no entry unless some entry actually carries platform -1.
            var platformId = -1;

            // A null or empty list returns null without logging anything.
            if (downloadUrl != null && downloadUrl.Count > 0)
            {
                switch (UnityEngine.Application.platform)
                {
                    case UnityEngine.RuntimePlatform.WindowsPlayer:
                        platformId = 1;
                        break;
                    case UnityEngine.RuntimePlatform.OSXPlayer:
                        platformId = 2;
                        break;
                    case UnityEngine.RuntimePlatform.Android:
                        platformId = 3;
                        break;
                    // The editor and every unlisted platform log an error and keep -1, so the
                    // result is normally null.
                    default:
                        UnityEngine.Debug.LogError($"NO suitable url");
                        platformId = -1;
                        break;
                }

                // FirstOrDefault returns the earliest match when codes repeat and null when none
                // match. A null element in the list would throw on t.platform.
                temp = downloadUrl.FirstOrDefault(t => t.platform == platformId);
            }

            return temp;
        }
    }

    [System.Serializable]
    public class PrivateKeyModel
    {
        public string privateKey;
    }

    /// <summary>
    /// Same room fields as RoomModel, but without the download list and the last-updated timestamp.
    /// </summary>
    [System.Serializable]
    public class RoomOpenedModel
    {
        public string projectId;
        public string relayCode;
        public string privateKey;
        public string playerName;
        public string roomName;
        public bool isPrivate;
        public int playersCount;
    }

    /// <summary>
    /// Pairs a room's privateKey with its current player count.
    /// </summary>
    [System.Serializable]
    public class RoomCountModel
    {
        public string privateKey;
        public int playersCount;
    }
}

namespace WebModels
{
    [System.Serializable]
    public class PlatformVersions
    {
        public List<ClientInfo> versions;
    }

    [System.Serializable]
    public class ClientInfo
    {
        /// <summary>
        /// Version is kept as a string, and no comparison or parsing of it happens in this code.
        /// </summary>
        public string version;
        public int platformId;
        public string downloadUrl;
        public string updateDate;
        public string createdDate;
    }
}
