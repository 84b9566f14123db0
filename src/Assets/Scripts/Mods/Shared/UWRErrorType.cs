/// <summary>
/// Failure kinds, from unknown and parse failures to rate limits and token problems.
/// </summary>
public enum UWRErrorType
{
    Unknown,
    ParseFailed,
    NetworkError,
    TooManyRequests,
    InvalidToken,
    TokenExpired
}
