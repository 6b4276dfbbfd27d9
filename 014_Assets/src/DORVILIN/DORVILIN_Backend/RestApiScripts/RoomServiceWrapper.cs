/*
 * Static facade that sends all room, project, model and client-version requests through one shared
 * RequestServiceClient, which InitRoomInfoMongoWrapper must create before any request method runs.
 * Each request method builds an endpoint path, clamping page, limit and sort values, and awaits a
 * read, create, update or delete call on that client. It forwards the raw RestResponse to the
 * optional callback and then parses the JSON through JsonHelper into projects, rooms, counts or
 * client info. Paged requests are bracketed by DebugRequestTime, so begin, receipt, cancellation
 * and failure are recorded per endpoint.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using WebModels;
using UnityEngine;

public static class RoomServiceWrapper
{
    /// <summary>
    /// Null until InitRoomInfoMongoWrapper runs; every request method dereferences it without a
    /// check, so IsInitialized should be true first.
    /// </summary>
    private static RequestServiceClient requestServiceClient;

    /// <summary>
    /// Calling this again replaces the client, so all later requests go to the new service URL.
    /// </summary>
    public static void InitRoomInfoMongoWrapper(string serviceUrl) {
        requestServiceClient = new RequestServiceClient(serviceUrl);
    }

    public static bool IsInitialized => requestServiceClient != null;

    /// <summary>
    /// Maps the running player platform to the numeric id sent to Version/GetClientInfo; the editor
    /// and every unlisted platform give 0, which GetClientInfoForCurrentPlatform treats as "no
    /// platform" and skips the request.
    /// </summary>
    public static int GetCurrentPlatformId() {
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
                return 1;
            case RuntimePlatform.OSXPlayer:
                return 2;
            case RuntimePlatform.Android:
                return 3;
            default:
                return 0;
        }
    }

    // --- helpers ---
    private static string BoolLower(bool v) => v ? "true" : "false";

    /// <summary>
    /// Percent-encodes a query value with null treated as empty; if escaping throws, the raw text
    /// is returned so the request is still built.
    /// </summary>
    private static string Escape(string s)
    {
        try { return Uri.EscapeDataString(s ?? ""); } catch { return s ?? ""; }
    }

    public static async UniTask<Project[]> GetAllProjects(CancellationToken token, Action<RestResponse> callback = null)
    {
        // The callback receives the raw response before parsing, and the null-conditional call
        // lets callers omit it.
        var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, "Project/GetProjects/true", token,
            (response) =>
            {
                callback?.Invoke(response);
            });

        // The project list arrives wrapped in ProjectData's data field; a null parse result is
        // returned as null rather than an empty array.
        var data = JsonHelper.ParseResponse<ProjectData>(response);
        return data == null ? null : data.data.ToArray();
    }

    public static async UniTask<Project> GetRoomInfoByProjectId(string projectId, CancellationToken token, Action<RestResponse> callback = null)
    {
        // The project id goes into the path as given, without escaping.
        var response = await requestServiceClient.GetDocumentAsync<EmptyBody>(null, $"Project/GetProject/{projectId}", token,
            (response) =>
            {
                callback?.Invoke(response);
            });

        return JsonHelper.ParseResponse<Project>(response);
    }

    // =================== Paged feed ===================
    public static async UniTask<Project[]> GetAvailableProjectsPaged(
        int page,
        int limit,
        bool includeLikes,
        CancellationToken token,
        Action<RestResponse> callback = null)
    {
        // Clamping keeps the query valid: page -3 and limit 0 become page=1&limit=1.
        page = Math.Max(1, page);
        limit = Math.Max(1, limit);

        // BoolLower writes "true"/"false", whereas bool.ToString would write "True"/"False".
        var endpoint = $"Project/GetAvailableProjectsPaged?page={page}&limit={limit}&includeLikes={BoolLower(includeLikes)}";

        var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, endpoint, token,
            (r) => callback?.Invoke(r));

        var data = JsonHelper.ParseResponse<ProjectData>(response);
        return data == null ? null : data.data.ToArray();
    }

    // =================== Paged feed (with sortBy) ===================
    public static string BuildAvailableProjectsPagedEndpoint(int page, int limit, bool includeLikes, int sortBy)
    {
        // The builder clamps on its own so any caller gets a valid string, e.g. (2, 20, false, -1)
        // gives "Project/GetAvailableProjectsPaged?page=2&limit=20&includeLikes=false&sortBy=0".
        page = Math.Max(1, page);
        limit = Math.Max(1, limit);
        sortBy = Math.Max(0, sortBy);

        return
            $"Project/GetAvailableProjectsPaged?page={page}&limit={limit}&includeLikes={BoolLower(includeLikes)}&sortBy={sortBy}";
    }

    public static async UniTask<Project[]> GetAvailableProjectsPaged(
        int page,
        int limit,
        bool includeLikes,
        int sortBy,
        CancellationToken token,
        Action<RestResponse> callback = null)
    {
        page = Math.Max(1, page);
        limit = Math.Max(1, limit);
        sortBy = Math.Max(0, sortBy);

        // The endpoint string is also the key under which DebugRequestTime records this request.
        var endpoint = BuildAvailableProjectsPagedEndpoint(page, limit, includeLikes, sortBy);

        DebugRequestTime.Begin(endpoint);

        try
        {
            var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, endpoint, token,
                (r) => callback?.Invoke(r));

            // Marked right after the await, so the recorded time excludes JSON parsing.
            DebugRequestTime.MarkReceived(endpoint);

            var data = JsonHelper.ParseResponse<ProjectData>(response);
            return data == null ? null : data.data.ToArray();
        }
        catch (OperationCanceledException)
        {
            // The more specific catch must precede the general one so cancellation is recorded as
            // "canceled"; the bare throw rethrows to the caller with its stack intact.
            DebugRequestTime.MarkCanceledOrFailed(endpoint, "canceled");
            throw;
        }
        catch (Exception ex)
        {
            // Records the exception type name, e.g. "failed: " followed by the name, then rethrows
            // so the caller still sees the failure.
            DebugRequestTime.MarkCanceledOrFailed(endpoint, $"failed: {ex.GetType().Name}");
            throw;
        }
    }


    // =================== Search ===================
    public static async UniTask<Project[]> SearchProjects(
        string query,
        int page,
        int limit,
        int sortBy,
        CancellationToken token,
        Action<RestResponse> callback = null)
    {
        page = Math.Max(1, page);
        limit = Math.Max(1, limit);
        sortBy = Math.Max(0, sortBy);

        // Escaping keeps reserved characters from splitting the query: "a&b c" is sent as
        // "a%26b%20c".
        var q = Escape(query ?? "");
        var endpoint = $"Project/SearchProjects?query={q}&page={page}&limit={limit}&sortBy={sortBy}";

        var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, endpoint, token,
            (r) => callback?.Invoke(r));

        var data = JsonHelper.ParseResponse<ProjectData>(response);
        return data == null ? null : data.data.ToArray();
    }

    // =================== Count (for pager) ===================
    public static async UniTask<int> GetProjectsCount(CancellationToken token, Action<RestResponse> callback = null)
    {
        var response = await requestServiceClient.GetDocumentAsync<EmptyBody>(null, "Project/GetProjectsCount", token,
            (r) => callback?.Invoke(r));

        // Returns 0 both for an empty collection and for an unparseable reply; only the callback
        // shows which.
        return ParseCount(response);
    }

    private static int ParseCount(RestResponse res)
    {
        // server may return raw int like "123"
        // or object like {"count":123}
        try
        {
            // The first positive field wins in the order totalCount, total, count, e.g.
            // {"total":40,"count":10} gives 40; all zeros fall through to the raw-integer attempt.
            var obj = JsonHelper.ParseResponse<ProjectsCountResponse>(res);
            if (obj != null)
            {
                if (obj.totalCount > 0) return obj.totalCount;
                if (obj.total > 0) return obj.total;
                if (obj.count > 0) return obj.count;
            }
        }
        catch { }

        try
        {
            // Second attempt for a bare number body such as "123"; a negative value is ignored and
            // ends in 0.
            var v = JsonHelper.ParseResponse<int>(res);
            if (v >= 0) return v;
        }
        catch { }

        // Reached when neither shape yields a usable value; parse exceptions from both attempts
        // are swallowed above.
        return 0;
    }

    
    // =================== Model api wrapper ===================
    public static async UniTask<Project> GetModelByProjectId(string projectId, CancellationToken token, Action<RestResponse> callback = null)
    {
        // Uses the Model route but parses the same Project shape as project lookups.
        var response = await requestServiceClient.GetDocumentAsync<EmptyBody>(null, $"Model/GetProject/{projectId}", token,
            (response) =>
            {
                callback?.Invoke(response);
            });

        return JsonHelper.ParseResponse<Project>(response);
    }

    public static async UniTask<Project[]> GetAvailableModelsPaged(
        int page,
        int limit,
        bool includeLikes,
        int sortBy,
        CancellationToken token,
        Action<RestResponse> callback = null)
    {
        page = Math.Max(1, page);
        limit = Math.Max(1, limit);
        sortBy = Math.Max(0, sortBy);

        // Built inline, not through BuildAvailableProjectsPagedEndpoint, because the controller
        // segment is Model rather than Project.
        var endpoint = $"Model/GetAvailableProjectsPaged?page={page}&limit={limit}&includeLikes={BoolLower(includeLikes)}&sortBy={sortBy}";

        return await GetPagedAsync(endpoint, token, callback);
    }

    public static async UniTask<Project[]> SearchModels(
        string query,
        int page,
        int limit,
        int sortBy,
        CancellationToken token,
        Action<RestResponse> callback = null)
    {
        page = Math.Max(1, page);
        limit = Math.Max(1, limit);
        sortBy = Math.Max(0, sortBy);

        var q = Escape(query ?? "");
        var endpoint = $"Model/SearchProjects?query={q}&page={page}&limit={limit}&sortBy={sortBy}";

        return await GetPagedAsync(endpoint, token, callback);
    }

    public static async UniTask<int> GetModelsCount(CancellationToken token, Action<RestResponse> callback = null)
    {
        var response = await requestServiceClient.GetDocumentAsync<EmptyBody>(null, "Model/GetProjectsCount", token,
            (r) => callback?.Invoke(r));

        return ParseCount(response);
    }

    /// <summary>
    /// Shared timed fetch for the model feed and search, with the same DebugRequestTime bracketing
    /// as the Project overload.
    /// </summary>
    private static async UniTask<Project[]> GetPagedAsync(string endpoint, CancellationToken token, Action<RestResponse> callback)
    {
        DebugRequestTime.Begin(endpoint);

        try
        {
            var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, endpoint, token,
                (r) => callback?.Invoke(r));

            DebugRequestTime.MarkReceived(endpoint);

            var data = JsonHelper.ParseResponse<ProjectData>(response);
            // Unlike the Project methods, this also returns null when the wrapper parses but its
            // data list is missing.
            return data == null || data.data == null ? null : data.data.ToArray();
        }
        catch (OperationCanceledException)
        {
            DebugRequestTime.MarkCanceledOrFailed(endpoint, "canceled");
            throw;
        }
        catch (Exception ex)
        {
            DebugRequestTime.MarkCanceledOrFailed(endpoint, $"failed: {ex.GetType().Name}");
            throw;
        }
    }


    public static async UniTask<RoomModel[]> GetAllOpenRooms(CancellationToken token, Action<RestResponse> callback = null)
    {
        var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, $"Room/GetNotPrivateRooms", token,
             (response) =>
             {
                 callback?.Invoke(response);
             });

        // Rooms come back as a bare JSON array, hence ParseResponseArray instead of a wrapper
        // type.
        return JsonHelper.ParseResponseArray<RoomModel>(response);
    }

    public static async UniTask<RoomModel[]> GetOpenRoomInfoByCode(string roomCode, CancellationToken token, Action<RestResponse> callback = null)
    {
        var roomCodeNames = new List<string>();
        roomCodeNames.Add(roomCode);

        // Each code becomes a repeated relayCodes parameter; roomCode "X1" yields
        // "Room/GetRooms?relayCodes=X1&" with the code unescaped.
        var sb = new StringBuilder();
        sb.Append("?");
        foreach (var roomCodeName in roomCodeNames)
        {
            sb.Append("relayCodes=" + roomCodeName + "&");
        }

        var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, $"Room/GetRooms{sb}", token,
             (response) =>
             {
                 callback?.Invoke(response);
             });

        return JsonHelper.ParseResponseArray<RoomModel>(response);
    }

    public static async UniTask<RestResponse> SendOpenRoomInfo(RoomModel roomInfo, CancellationToken token, Action<RestResponse> callback = null)
    {
        // Only these fields are copied into the creation body; no other RoomModel data is sent.
        var sendingModel = new RoomOpenedModel
        {
            projectId = roomInfo.projectId,
            relayCode = roomInfo.relayCode,
            privateKey = roomInfo.privateKey,
            playerName = roomInfo.playerName,
            roomName = roomInfo.roomName,
            isPrivate = roomInfo.isPrivate,
            playersCount = roomInfo.playersCount
        };

        return await requestServiceClient.CreateDocumentAsync(sendingModel, $"Room/AddRoom", token,
             (response) =>
             {
                 callback?.Invoke(response);
             });
    }

    public static async UniTask<RestResponse> UpdateOpenRoomInfo(RoomModel roomInfo, CancellationToken token, Action<RestResponse> callback = null)
    {
        // The update carries only privateKey and the new player count.
        var sendingModel = new RoomCountModel
        {
            privateKey = roomInfo.privateKey,
            playersCount = roomInfo.playersCount
        };

        return await requestServiceClient.UpdateDocumentAsync(sendingModel, $"Room/UpdateRoom", token,
             (response) =>
             {
                 callback?.Invoke(response);
             });
    }

    public static async UniTask<RestResponse> DeleteOpenRoomByCode(string privateKey, CancellationToken token, Action<RestResponse> callback = null)
    {
        // The key travels in the request body of the delete call, not in the path.
        var sendingModel = new PrivateKeyModel
        {
            privateKey = privateKey,
        };

        return await requestServiceClient.DeleteDocumentAsync<PrivateKeyModel>(sendingModel, $"Room/RemoveRoom", token,
             (response) =>
             {
                 callback?.Invoke(response);
             });
    }

    public static async UniTask<RestResponse> RemoveOldOpenRooms(int timeout, CancellationToken token, Action<RestResponse> callback = null)
    {
        // The timeout is written into the path as a plain integer segment, and an EmptyBody
        // instance is sent as the body.
        return await requestServiceClient.DeleteDocumentAsync(new EmptyBody(), $"Room/RemoveUnusedRooms/{timeout.ToString()}", token, (response) =>
        {
             callback?.Invoke(response);
        });
    }

    public static async UniTask<ClientInfo[]> GetClientInfo(int platformId, CancellationToken token, Action<RestResponse> callback = null)
    {
        string endpoint = "Version/GetClientInfo";
        // Ids of 0 or below omit the filter, so the service is asked for every platform's entries.
        if (platformId > 0)
            endpoint += "?platformId=" + platformId.ToString();

        var response = await requestServiceClient.GetDocumentsAsync<EmptyBody>(null, endpoint, token,
             (response) =>
             {
                 callback?.Invoke(response);
             });

        return JsonHelper.ParseResponseArray<ClientInfo>(response);
    }

    public static async UniTask<ClientInfo> GetClientInfoForCurrentPlatform(CancellationToken token, Action<RestResponse> callback = null)
    {
        var pid = GetCurrentPlatformId();
        if (pid == 0)
            return null;

        // The callback is passed through, so it sees the raw response of the underlying
        // GetClientInfo request.
        var arr = await GetClientInfo(pid, token, callback);
        if (arr == null || arr.Length == 0)
            return null;

        // знаходимо точний збіг платформи, інакше беремо перший запис
        for (int i = 0; i < arr.Length; i++)
        {
            var item = arr[i];
            if (item != null && item.platformId == pid)
                return item;
        }

        // Fallback when no entry matches the current platform id.
        return arr[0];
    }

    /// <summary>
    /// Public int fields let a JSON field mapper fill whichever of the three keys appears; absent
    /// keys stay 0, which ParseCount treats as missing.
    /// </summary>
    [Serializable]
    private class ProjectsCountResponse
    {
        // keep open for flexible JsonUtility
        public int count;
        public int total;
        public int totalCount;
    }
}
