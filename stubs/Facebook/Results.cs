// Stand-in for the Facebook SDK's result types (Facebook.Unity): the callback delegates, HttpMethod,
// AccessToken and the result interfaces the game reads, all served by one plain Result class.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Unity
{
    /// <summary>
    /// Every callback gets the same Result: RawResult is the body serialised to JSON, or null with
    /// Error set, and Cancelled is always false, unlike the SDK, where a closed dialog sets it.
    /// </summary>
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET exists here; the SDK's enum also has POST and DELETE.
    /// </summary>
    public enum HttpMethod
    {
        GET
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public interface IResult
    {
        string RawResult { get; }
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IAppRequestResult : IResult { }

    public interface IAppInviteResult : IResult { }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string Ref { get; }
        string TargetUrl { get; }
    }

    internal sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult, IShareResult, IAppLinkResult
    {
        public Result(object body, string error = null)
        {
            RawResult = body == null ? null : JsonConvert.SerializeObject(body);
            Error = error;
        }

        public string RawResult { get; }
        public string Error { get; }
        public bool Cancelled => false;
        public string PostId { get; set; }
        public string Url { get; set; }
        public string Ref { get; set; }
        public string TargetUrl { get; set; }

        public override string ToString() => RawResult ?? Error;
    }
}
