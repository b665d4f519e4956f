// Stand-in for the Facebook SDK (Facebook.Unity): a plain local sign-in with one fixed local user
// and a few friends of theirs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public IEnumerable<string> To { get; set; }

        internal Result(string rawResult)
        {
            ResultDictionary = MiniJSON.Json.Deserialize(rawResult) as IDictionary<string, object>;
        }
    }

    public static class FB
    {
        // The local user every sign-in answers with.
        public const string LocalUserId = "10000000000001";
        public const string LocalUserName = "Local Player";

        // The local user's friends who play the game, by id, as "me/friends" lists them.
        public static readonly Dictionary<string, string> LocalUserFriends = new Dictionary<string, string>
        {
            ["10000000000002"] = "Dana Reed",
            ["10000000000003"] = "Eric Hart"
        };

        // The local user's friends who don't play it yet, by invite token, as "me/invitable_friends" lists them.
        public static readonly Dictionary<string, string> LocalUserInvitableFriends = new Dictionary<string, string>
        {
            ["invite-token-1"] = "Fay Moss",
            ["invite-token-2"] = "Gus Lane"
        };

        static int requestCount;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// The hide-Unity callback and auth response are ignored in this stub; the SDK can call
        /// onHideUnity when its own UI covers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Debug.Log("Facebook: init");
            NativeBridge.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        // Signs the local user in with the permissions asked for.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // No login dialog is shown: every permission asked for is granted, and the result is
            // never cancelled or in error, unlike the SDK, where the user can decline.
            List<string> granted = new List<string>(permissions ?? new string[0]);
            Debug.Log("Facebook: log in with " + string.Join(", ", granted));
            NativeBridge.Post(() =>
            {
                AccessToken.CurrentAccessToken = new AccessToken(LocalUserId, granted);
                Result result = new Result("{\"user_id\":\"" + LocalUserId + "\",\"access_token\":\"local-token\"}");
                result.AccessToken = AccessToken.CurrentAccessToken;
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        public static void LogOut()
        {
            Debug.Log("Facebook: log out");
            AccessToken.CurrentAccessToken = null;
        }

        // Answers the local user for "me", and their friends for "me/friends" and "me/invitable_friends"; other paths get an empty object.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("Facebook: " + method + " " + query);
            // The query string is dropped and the method and form data are ignored, so
            // "/me/friends?limit=1" still lists both friends, where the Graph API would honour the
            // limit.
            string path = query.Split('?')[0].Trim('/');
            string raw;
            if (path == "me")
            {
                raw = "{\"id\":\"" + LocalUserId + "\",\"name\":\"" + LocalUserName + "\"}";
            }
            else if (path == "me/friends")
            {
                raw = FriendList(LocalUserFriends);
            }
            else if (path == "me/invitable_friends")
            {
                raw = FriendList(LocalUserInvitableFriends);
            }
            else
            {
                raw = "{}";
            }
            NativeBridge.Post(() =>
            {
                if (callback != null)
                {
                    callback(new Result(raw));
                }
            });
        }

        static string FriendList(Dictionary<string, string> friends)
        {
            List<string> data = new List<string>();
            foreach (KeyValuePair<string, string> friend in friends)
            {
                data.Add("{\"id\":\"" + friend.Key + "\",\"name\":\"" + friend.Value + "\"}");
            }
            return "{\"data\":[" + string.Join(",", data) + "],\"summary\":{\"total_count\":" + friends.Count + "}}";
        }

        // An invite: sent to the recipients given (none chosen when no list is given).
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // No dialog opens and filters, excludeIds, maxRecipients, data and title are ignored;
            // with no list given, To comes back empty, whereas the SDK lets the user pick
            // recipients.
            List<string> recipients = new List<string>(to ?? new string[0]);
            requestCount++;
            string requestId = "local-request-" + requestCount;
            Debug.Log("Facebook: app request " + requestId + " \"" + message + "\" to " + string.Join(", ", recipients));
            NativeBridge.Post(() =>
            {
                Result result = new Result("{\"request\":\"" + requestId + "\"}");
                result.To = recipients;
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("Facebook: app event " + logEvent + (valueToSum.HasValue ? " value " + valueToSum.Value : "") + (parameters != null ? " {" + string.Join(", ", parameters) + "}" : ""));
        }
    }
}
