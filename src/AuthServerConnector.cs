/*
 * Runs one auth request as a coroutine on this component, so the game object has to stay active
 * until the reply arrives. The identity goes out as UTF-8 JSON with a Content-Type header, and the
 * reply is sorted into success or one Errors value. A transport error gives ServiceNotAvailable,
 * and a body that is not a JSON object gives LogicError. Otherwise the "error" field picks the
 * result, with unknown codes treated as LogicError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Asks the auth server for a game server. Connect posts the client's identity as a JSON object;
/// the reply carries the lobby URL and the tickets, or an "error" code. Exactly one of the two
/// events is raised for each Connect.
/// </summary>
internal class AuthServerConnector : MonoBehaviour
{
    public enum Errors
    {
        ServiceNotAvailable,
        MaxLobbyOnline,
        NoGameServersAvailable,
        OldAPIVersion,
        LogicError
    }

    public event Action<AuthServerConnector, PlayerLoginData> OnAuthRequesSuccess;
    public event Action<AuthServerConnector, Errors> OnAuthRequestFailed;

    private ILogger logger;

    public void Connect(ILogger logger, string deviceUniqId, string authServerUrl, string version, string loginExternId,
        string apiVersion, string language, string os)
    {
        // Kept for the coroutine, which logs after Connect has returned.
        this.logger = logger;
        var request = new Hashtable
        {
            { "deviceId", deviceUniqId },
            { "version", version },
            { "loginExternId", loginExternId },
            { "apiVersion", apiVersion },
            { "language", language },
            { "os", os }
        };
        var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
        StartCoroutine(SendAuth(authServerUrl, Encoding.UTF8.GetBytes(JSON.JsonEncode(request)), headers));
    }

    private IEnumerator SendAuth(string url, byte[] post, Dictionary<string, string> headers)
    {
        var www = new WWW(url, post, headers);
        yield return www;

        // Any WWW error counts as the service being unavailable, whatever body the server sent.
        if (!string.IsNullOrEmpty(www.error))
        {
            logger.Send("Auth request failed: " + www.error, ErrorLevel.warning);
            Failed(Errors.ServiceNotAvailable);
            yield break;
        }

        var reply = JSON.JsonDecode(www.text) as Hashtable;
        if (reply == null)
        {
            Failed(Errors.LogicError);
            yield break;
        }

        switch (reply.TryGet("error", string.Empty))
        {
            // A reply with no "error" key lands here too, since the lookup falls back to the empty
            // string.
            case "":
                logger.Send("Auth answered, lobby " + reply.TryGet("serverUrl", string.Empty), ErrorLevel.info);
                // With no subscriber, the success is dropped and no failure is raised in its
                // place.
                if (OnAuthRequesSuccess != null)
                {
                    // Fields missing from the reply become empty strings; the URL and tickets are
                    // not checked before the event is raised.
                    OnAuthRequesSuccess(this, new PlayerLoginData
                    {
                        ServerUrl = reply.TryGet("serverUrl", string.Empty),
                        LobbyTicket = reply.TryGet("lobbyTicket", string.Empty),
                        InstanceTicket = reply.TryGet("instanceTicket", string.Empty)
                    });
                }
                break;
            case "max_lobby_online":
                Failed(Errors.MaxLobbyOnline);
                break;
            case "no_game_servers":
                Failed(Errors.NoGameServersAvailable);
                break;
            case "old_api_version":
                Failed(Errors.OldAPIVersion);
                break;
            default:
                Failed(Errors.LogicError);
                break;
        }
    }

    private void Failed(Errors error)
    {
        // With no subscriber, a failure is dropped without any notice.
        if (OnAuthRequestFailed != null)
        {
            OnAuthRequestFailed(this, error);
        }
    }
}
