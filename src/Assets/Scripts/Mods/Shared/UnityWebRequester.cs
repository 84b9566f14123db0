/*
 * Sends JSON POST requests through Xsolla's WebRequestHelper and turns each finished
 * UnityWebRequest into a typed response object. PostRequest passes a callback to the helper, and
 * that callback runs ProcessResponse. ProcessResponse reads the body text and sorts the result by
 * status code. Codes of 400 and above give an error response, built from parsed UWRError JSON when
 * that parse succeeds. Any other code gives a response whose Data is the body parsed as T.
 * UWRResponse carries the status, the error text, the parsed error and an error kind, and
 * UWRResponse<T> adds the typed payload, exposed through Content. LogRequest writes the url, the
 * request body and the response text to the logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Networking;
using UnityEngine.Scripting;
using Xsolla.Core;

public static class UnityWebRequester
{
    /// <summary>
    /// onComplete receives the response only when ProcessResponse returns true, and onError
    /// receives it otherwise. Both callbacks are optional, so passing null for one of them silently
    /// drops that outcome. T is limited to classes so that a null parse result can mean failure.
    /// </summary>
    public static void PostRequest<T>(string url, object jsonObject, List<WebRequestHeader> requestHeaders,
        Action<UWRResponse<T>> onComplete = null, Action<UWRResponse<T>> onError = null) where T : class
    {
        WebRequestHelper.Instance.PostUnityRequestNoAnalytics(url, jsonObject, requestHeaders, request =>
        {
            if (ProcessResponse<T>(request, out var response))
            {
                onComplete?.Invoke(response);
            }
            else
            {
                onError?.Invoke(response);
            }
        });
    }

    /// <summary>
    /// Returns true only when the status is below 400 and the body parses to a non-null T. A status
    /// below 400 that is not 2xx still takes the data path, so outside the error range the outcome
    /// depends only on whether the body parses.
    /// </summary>
    private static bool ProcessResponse<T>(UnityWebRequest webRequest, out UWRResponse<T> response) where T : class
    {
        var responseText = webRequest.downloadHandler.text;
        
        // The two flags together cover every code from 400 up. For example, 404 sets isClientError
        // and 503 sets isServerError, and both take the same branch.
        var isServerError = webRequest.responseCode >= 500;
        var isClientError = webRequest.responseCode >= 400 && webRequest.responseCode < 500;
        if (isServerError || isClientError)
        {
            // When the error body is null or does not parse into a UWRError, the fallback below
            // reports ErrorType Unknown.
            var errorData = responseText != null ? ParseUtils.FromJson<UWRError>(responseText) : null;
            if (errorData != null)
            {
                // This constructor derives ErrorType from errorData.Code and the status through
                // GetErrorType.
                response = new UWRResponse<T>((int) webRequest.responseCode, webRequest.error, errorData);
            }
            else
            {
                response = new UWRResponse<T>
                {
                    StatusCode = (int) webRequest.responseCode,
                    ErrorText = webRequest.error + $"\n Couldn't parse response error!",
                    ErrorType = UWRErrorType.Unknown,
                };
            }
            
            return false;
        }

        var data = responseText != null ? ParseUtils.FromJson<T>(responseText) : null;
        if (data != null)
        {
            response = new UWRResponse<T>
            {
                StatusCode = (int) webRequest.responseCode,
                Data = data,
            };
            return true;
        }
        
        // A body that fails to parse is reported as ParseFailed, even when the status code is 2xx.
        response = new UWRResponse<T>
        {
            StatusCode = (int) webRequest.responseCode,
            ErrorText = webRequest.error + $"\n Couldn't parse response data!",
            ErrorType = UWRErrorType.ParseFailed,
        };
        
        return false;
    }

    private static void LogRequest(UnityWebRequest webRequest)
    {
        var responseText = webRequest.downloadHandler.text;
        
        var logData = $"WebRequest: {webRequest.url}";
        
        // Only the presence of the response's Authorization header is logged, and its value is
        // replaced by asterisks.
        var authHeader = webRequest.GetResponseHeader("Authorization");
        if (!string.IsNullOrEmpty(authHeader))
        {
            logData += "\n\nAuthorization: ***";
        }

        // uploadHandler can be null when a request has no body, and the null-conditional skips the
        // request section in that case.
        var requestBodyData =  webRequest.uploadHandler?.data;
        if (requestBodyData != null)
        {
            var requestData = Encoding.UTF8.GetString(requestBodyData);
            logData += $"\n\nRequest: {requestData}";
        }
        
        if (!string.IsNullOrEmpty(responseText))
        {
            logData += $"\n\nResponse: {responseText}";
        }
        
        Logger.Log($"{logData}\n");
    }
}

/// <summary>
/// Maps the JSON error fields title, detail, code, type, status and requestId. The Preserve
/// attribute keeps the parameterless constructor from being stripped, so the JSON deserializer can
/// still create instances.
/// </summary>
[Serializable]
public class UWRError
{
    [JsonProperty("title")]
    public string Title;
    
    [JsonProperty("detail")]
    public string Detail;
    
    [JsonProperty("code")]
    public int Code;
    
    [JsonProperty("type")]
    public string Type;
    
    [JsonProperty("status")]
    public int Status;
    
    [JsonProperty("requestId")]
    public string RequestId;

    [Preserve]
    public UWRError()
    {
    }
}

/// <summary>
/// A non-generic base, so code can read the status and error of a response without knowing its
/// payload type. Content is null here, and UWRResponse&lt;T&gt; overrides it.
/// </summary>
public class UWRResponse
{
    public int StatusCode { get; set; }
    public string ErrorText { get; set; }
    public UWRError Error { get; set; }
    public UWRErrorType ErrorType { get; set; }
    public virtual object Content { get => null; }

    /// <summary>
    /// A status of 0, or any status outside 200 to 599, matches none of these four ranges.
    /// </summary>
    public bool IsSuccessful => StatusCode >= 200 && StatusCode < 300;
    public bool IsRedirection => StatusCode >= 300 && StatusCode < 400;
    public bool IsClientError => StatusCode >= 400 && StatusCode < 500;
    public bool IsServerError => StatusCode >= 500 && StatusCode < 600;

    public UWRResponse()
    {
    }

    /// <summary>
    /// This constructor reads error.Code, so error must not be null.
    /// </summary>
    public UWRResponse(int statusCode, string errorText, UWRError error)
    {
        StatusCode = statusCode;
        ErrorText = errorText;
        Error = error;
        ErrorType = GetErrorType(error.Code, statusCode);
    }

    /// <summary>
    /// Gets the error type from the error code and status code.
    /// </summary>
    /// <returns>A built-in value of the <see cref="UWRErrorType"/> enum.</returns>
    private UWRErrorType GetErrorType(int errorCode, int statusCode)
    {
        // An error code of 0 gives Unknown whatever the status. Otherwise a status of 500 or more
        // gives NetworkError, and below that the codes 50, 51 and 52 are mapped. For example, code
        // 51 with status 401 gives InvalidToken, while code 51 with status 502 gives NetworkError.
        UWRErrorType type;
        if (errorCode == 0)
        {
            type = UWRErrorType.Unknown;
        }
        else if (statusCode >= 500)
        {
            type = UWRErrorType.NetworkError;
        }
        else
        {
            switch (errorCode)
            {
                case 50:
                    type = UWRErrorType.TooManyRequests;
                    break;
                case 51:
                    type = UWRErrorType.InvalidToken;
                    break;
                case 52:
                    type = UWRErrorType.TokenExpired;
                    break;
                default:
                    type = UWRErrorType.Unknown;
                    break;
            }
        }

        return type;
    }

    /// <summary>
    /// Gets a string containing a response status code and error data.
    /// </summary>
    /// <returns>String containing a response status code and error data.</returns>
    public override string ToString()
    {
        // Success is judged by IsSuccessful, so a 3xx response prints "Error:" followed by its
        // ErrorType. A failed call might print "Error: InvalidToken. Status code: 401. Error code:
        // 51. Error text: ...".
        StringBuilder statusMessage = new StringBuilder();

        if (!IsSuccessful)
        {
            statusMessage.Append($"Error: {ErrorType}.");
        }
        else
        {
            statusMessage.Append("Successfull.");
        }

        statusMessage.Append($" Status code: {StatusCode}.");
        
        if (Error != null)
        {
            statusMessage.Append($" Error code: {Error.Code}.");
        }
        
        if (!String.IsNullOrEmpty(ErrorText))
        {
            statusMessage.Append(" Error text: " + ErrorText + ".");
        }

        return statusMessage.ToString();
    }
}

public class UWRResponse<T> : UWRResponse
{
    public T Data { get; set; }

    /// <summary>
    /// Exposes Data through the base type's untyped Content property.
    /// </summary>
    public override object Content { get => Data; }

    public UWRResponse()
    {
    }

    public UWRResponse(int statusCode, string errorText, UWRError error) : base(statusCode, errorText, error)
    {
    }
}
