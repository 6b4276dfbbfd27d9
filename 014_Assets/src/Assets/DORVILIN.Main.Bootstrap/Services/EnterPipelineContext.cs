/*
 * Mutable state shared by every pipeline stage for one run. The Start methods fill the request and
 * source fields. Stages then add resolved room data, cache paths, the NeedDownload and NeedUnpack
 * flags, and HasStartedSceneLoad, which the controller reads to choose how to end a failed or
 * cancelled run.
 */
using DORVILIN.RelaySupport;
using UnityEngine;
using WebModels;

namespace DORVILIN.Relay.Bootstrap
{
    public class EnterPipelineContext
    {
        public RoomServerRequestDTO Request { get; set; }
        public ProjectDescription ProjectDescription { get; set; }
        public bool IsPublicHost { get; set; }
        public bool IsSoloHost { get; set; }
        public bool IsJoinByCode { get; set; }
        public bool IsJoinByButton { get; set; }
        public string ProjectId { get; set; }
        public string RoomName { get; set; }
        public string JoinCode { get; set; }

        public Sprite Thumbnail { get; set; }
        public string ProjectDisplayNameEn { get; set; }
        public string ProjectDisplayNameRu { get; set; }

        /// <summary>
        /// Expected archive length in bytes. A value of zero or less makes the cache checker reject
        /// any cached zip.
        /// </summary>
        public long RemoteFileSize { get; set; }
        public string RemoteUrlRoot { get; set; }
        public bool IsRemoteContent { get; set; }
        public bool IsContentInArchive { get; set; }

        public string ContentName { get; set; }
        public string ArchiveLocalPath { get; set; }  // where .zip folder stores
        public string UnpackedRoomPath { get; set; } // where downloaded content unpacked

        public bool NeedDownload { get; set; }
        public bool NeedUnpack { get; set; }
        public RelayFrontend RelayFrontend { get; set; }
        public LoadingCanvas LoadingCanvas { get; set; }
        public bool HasStartedSceneLoad { get; set; }

        public System.Action PostContentLoad { get;  set; }

        /// <summary>
        /// Maps the running player platform to the folder names the cache checker looks for. Any
        /// other platform, editors included, gets NOSUBFOLDER.
        /// </summary>
        public string GetPlatformSubfolder()
        {
            string platformSubfolder = "NOSUBFOLDER";
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    platformSubfolder = "Windows";
                    break;
                case RuntimePlatform.OSXPlayer:
                    platformSubfolder = "MacOS";
                    break;
                case RuntimePlatform.Android:
                    platformSubfolder = "Android";
                    break;
            }
            return platformSubfolder;
        }
    }
}
