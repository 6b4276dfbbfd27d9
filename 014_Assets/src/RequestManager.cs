/*
 * Sends JSON requests to a REST service at a base URL plus an endpoint path, returning a
 * RestResponse and optionally passing it to a callback. The public create, update, delete and get
 * methods only choose the HTTP verb and route through GetResponseWithErrorHandleAsync, which logs
 * error responses before the caller's callback runs. The generic SendRequestAsync serializes the
 * document with JsonUtility, and the string overload performs the UnityWebRequest and turns
 * network and HTTP failures into a RestResponse instead of throwing; cancellation propagates as an
 * exception.
 */
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class RequestServiceClient
{
    private readonly string PROJECTS_SERVICE_URL;

    public RequestServiceClient(string serviceUrl)
    {
        PROJECTS_SERVICE_URL = serviceUrl;
    }
    
    
    public async UniTask<RestResponse> CreateDocumentAsync<T>(T document, string endpoint, CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        return await GetResponseWithErrorHandleAsync(document, "POST", endpoint, token,
            response => { callback?.Invoke(response); });
    }

    public async UniTask<RestResponse> UpdateDocumentAsync<T>(T updatedDocument, string endpoint, CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        return await GetResponseWithErrorHandleAsync(updatedDocument, "PUT", endpoint, token,
            response => { callback?.Invoke(response); });
    }

    /// <summary>
    /// Like the other verbs, delete sends the document as a JSON request body rather than as query
    /// parameters.
    /// </summary>
    public async UniTask<RestResponse> DeleteDocumentAsync<T>(
        T documentInstWithSearchParams,
        string endpoint,
        CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        return await GetResponseWithErrorHandleAsync(documentInstWithSearchParams, "DELETE", endpoint, token, response =>
        {
            callback?.Invoke(response);
        });
    }

    public async UniTask<RestResponse> GetDocumentAsync<T>(
        T documentInstWithSearchParams,
        string endpoint,
        CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        return await GetResponseWithErrorHandleAsync(documentInstWithSearchParams, "GET", endpoint, token, response =>
        {
            callback?.Invoke(response);
        });
    }

    public async UniTask<RestResponse> GetDocumentsAsync<T>(
        T documentInstWithSearchParams,
        string endpoint,
        CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        return await GetResponseWithErrorHandleAsync(documentInstWithSearchParams, "GET", endpoint, token, response =>
        {
            callback?.Invoke(response);
        });
    }

    private async UniTask<RestResponse> SendRequestAsync<T>(T document, string method, string endpoint,
        CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        // A null document is sent as an empty JSON object; the endpoint is appended to the base
        // URL with no separator added.
        var objectJson = document == null ? "{}" : JsonUtility.ToJson(document);
        string uri = PROJECTS_SERVICE_URL + endpoint;
        // With all arguments strings, this call resolves to the non-generic overload that performs
        // the request.
        return await SendRequestAsync(uri, method, objectJson, token, response => { callback?.Invoke(response); });
    }

    public async UniTask<RestResponse> GetResponseWithErrorHandleAsync<T>(T documentInstWithSearchParams, string method, string endpoint,
        CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        return await SendRequestAsync(documentInstWithSearchParams, method, endpoint, token,
            response =>
            {
                // Logging happens first, so the caller's callback sees the response after any
                // error is logged.
                HandleErrors(response);
                callback?.Invoke(response);
            });
    }

    private void HandleErrors(RestResponse response)
    {
        if (response != null && response.HasError)
        {
            Debug.LogError(response.ErrorMessage);
        }
    }

    public async UniTask<RestResponse> SendRequestAsync(
        string uri,
        string method,
        string inputJson,
        CancellationToken token,
        System.Action<RestResponse> callback = null)
    {
        RestResponse response = null;

        try
        {
            using var request = new UnityWebRequest(uri, method);

            // A null body is sent as an empty JSON object.
            var inputBytes = Encoding.UTF8.GetBytes(inputJson ?? "{}");

            request.SetRequestHeader("User-Agent", "UnityClient");
            request.SetRequestHeader("Content-Type", "application/json; charset=utf-8");
            request.uploadHandler = new UploadHandlerRaw(inputBytes);
            request.downloadHandler = new DownloadHandlerBuffer();

            // WithCancellation makes this await throw OperationCanceledException when the token
            // fires.
            await request.SendWebRequest().WithCancellation(token);

            response = new RestResponse(
                (int)request.responseCode,
                request.downloadHandler.text ?? "",
                request.error
            );

            // The callback runs before the method returns, so callers can use either the callback
            // or the returned value.
            callback?.Invoke(response);
            return response;
        }
        catch (System.OperationCanceledException)
        {
            throw; // унес в тот кто вызвал
        }
        catch (UnityWebRequestException ex)
        {
            // UniTask raises this when the request finishes with a connection or HTTP error; its
            // code, body and error text are carried into the response so callers still get a
            // result.
            response = new RestResponse(
                (int)ex.ResponseCode,
                ex.Text ?? "",
                ex.Error
            );
            callback?.Invoke(response);
            return response;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning(ex);
            // Any other failure gets response code 0 with an empty body and the exception message
            // as the error.
            response = new RestResponse(0, "", ex.Message);
            callback?.Invoke(response);
            return response;
        }
    }
}
