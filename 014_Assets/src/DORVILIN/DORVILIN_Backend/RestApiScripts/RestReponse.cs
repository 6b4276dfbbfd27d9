/*
 * Holds the outcome of a REST call; the constructor derives the flags from the text and error,
 * e.g. text "[]" (length 2) gives IsEmpty true even with no error, and any non-null error makes
 * both HasError and IsEmpty true.
 */
using UnityEngine;

public class RestResponse
{
    public bool HasError { get; set; }
    public bool IsEmpty  { get; set; }

    public string ErrorMessage { get; set; }
    public int StatusCode { get; set; }
    public string Content { get; set; }

    public RestResponse(int statusCode, string text, string error = null) {
        HasError = error != null;
        IsEmpty = HasError || text.Length < 3;
        ErrorMessage = error;
        StatusCode = statusCode;
        Content = text;
    }
}

public class EmptyBody {
}
