/*
 * Static client that formats log entries as "!SOS" XML messages and writes them to a socket
 * listener. Each public level method picks a category key, can add caller info from GetDebugInfo,
 * and escapes the text into one string for LogMessage. Until SetOn's connect callback fires, and
 * again after a write reports failure, messages are queued in a list that OnConnected replays.
 * Single messages use the showMessage template; title and message pairs use the foldable template
 * with an indented body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Object = System.Object;

internal static class Sos
{
    #region Constants

    /// <summary>
    /// Уровень трассировки.
    /// </summary>
    private const string TraceKey = "TRACE";

    /// <summary>
    /// Уровень отладки.
    /// </summary>
    private const string DebugKey = "DEBUG";

    /// <summary>
    /// Уровень информации.
    /// </summary>
    private const string InfoKey = "INFO";

    /// <summary>
    /// Уровень предупреждения.
    /// </summary>
    private const string WarningKey = "WARNING";

    /// <summary>
    /// Уровень ошибки.
    /// </summary>
    private const string ErrorKey = "ERROR";

    /// <summary>
    /// Уровень критической ошибки.
    /// </summary>
    private const string FatalKey = "FATAL";

    /// <summary>
    /// Шаблон сообщения.
    /// </summary>
    private const string Message = "!SOS<showMessage key='{0}'>{1}</showMessage>";

    /// <summary>
    /// Шаблон сложного сообщения.
    /// </summary>
    private const string FoldMessage = "!SOS<showFoldMessage key='{0}'><title>{1}</title><message>	{2}</message></showFoldMessage>";

    #endregion

    /// <summary>
    /// Запись в окно.
    /// </summary>
    private static SosListener sos = null;

    /// <summary>
    /// Работает ли sos.
    /// </summary>
    private static bool _enabled = false;

    /// <summary>
    /// Типа разворачиваемая строка.
    /// </summary>
    private static readonly string _newLineFond = string.Format("{0}	", Environment.NewLine);

    #region Messages

    /// <summary>
    /// Сообщения до инициализации sos окна.
    /// </summary>
    private static List<string> messages = new List<string>();

    #endregion

    /// <summary>
    /// Starts disabled, so everything logged before SetOn connects is buffered.
    /// </summary>
    static Sos()
    {
        sos = new SosListener();
        _enabled = false;
    }

    /// <summary>
    /// Устанавливает новый лог, в который будет вестись запись.
    /// </summary>
    public static void SetOn(string host, int port)
    {
        // Writing is enabled only in the callback, so messages logged while connecting are still
        // queued.
        sos.Connect(host, port, OnConnected);
    }

    private static void OnConnected(object sender, EventArgs e)
    {
        _enabled = true;

        // The queue is swapped out before replay because LogMessage appends to messages when
        // disabled. If a write fails mid-replay, the rest go into the new list instead of changing
        // the list being enumerated.
        List<string> pending = messages;
        messages = new List<string>();
        foreach(string message in pending)
            LogMessage(message);
    }

    public static void Error(string message)
    {
        // Level 2 skips GetDebugInfo and Error itself, so the recorded frame is the code that
        // called Error.
        LogMessage(message, GetDebugInfo(2), ErrorKey);
    }

    public static void Error(string title, string message)
    {
        LogMessage(title, string.Format("{0}\n{1}", message, GetDebugInfo(2)), ErrorKey);
    }

    public static void Fatal(string message)
    {
        LogMessage(message, GetDebugInfo(2), FatalKey);
    }

    public static void Fatal(string title, string message)
    {
        LogMessage(title, string.Format("{0}\n{1}", message, GetDebugInfo(2)), FatalKey);
    }

    public static void Warning(string message)
    {
        LogMessage(message, GetDebugInfo(2), WarningKey);
    }

    public static void Warning(string title, string message)
    {
        LogMessage(title, string.Format("{0}\n{1}", message, GetDebugInfo(2)), WarningKey);
    }

    public static void Transport(string message)
    {
        // Transport entries use the INFO category and carry no caller info.
        LogMessage(message, InfoKey);
    }

    public static void Transport(string title, string message)
    {
        LogMessage(title, message, InfoKey);
    }

    public static void Debug(string message)
    {
        LogMessage(message, DebugKey);
    }

    public static void DebugExt(int level, string message)
    {
        // The caller chooses how many frames to skip; 2 names its own caller, as Error does.
        LogMessage(message, GetDebugInfo(level), DebugKey);
    }

    public static void Debug(string title, string message)
    {
        LogMessage(title, message, DebugKey);
    }

    public static void Trace(string message)
    {
        LogMessage(message, TraceKey);
    }

    public static void Trace3Level(string message)
    {
        // Level 3 goes one frame past the direct caller and names the caller's caller.
        LogMessage(message, GetDebugInfo(3), TraceKey);
    }

    public static void Trace(string message, params Object[] values)
    {
        // A mismatch between placeholders and values throws from string.Format before anything is
        // logged.
        LogMessage(string.Format(message, values), TraceKey);
    }

    public static void Trace(string title, string message)
    {
        LogMessage(title, message, TraceKey);
    }

    private static void LogMessage(string message, string category)
    {
        LogMessage(string.Format(Message, category, XmlEscape(message)));
    }

    private static void LogMessage(string title, string message, string category)
    {
        // Only the body is folded: its line breaks gain a tab so continuation lines are indented
        // under the title.
        LogMessage(string.Format(FoldMessage, category, XmlEscape(title), XmlEscape(message, true)));
    }

    /// <summary>
    /// Производит запись в лог.
    /// </summary>
    private static void LogMessage(string m)
    {
        if (!_enabled)
        {
            messages.Add(m);
            return;
        }

        // A return of 1 disables writing, so later messages go back to the queue until a later
        // connect callback enables it.
        int result = sos.WriteLine(m);

        if (result == 1)
        {
            _enabled = false;
        }
    }

    /// <summary>
    /// Заменяет специальные символы в строке.
    /// </summary>
    private static string XmlEscape(string message)
    {
        return XmlEscape(message, false);
    }

    /// <summary>
    /// Заменяет специальные символы в строке.
    /// </summary>
    private static string XmlEscape(string message, bool fonding)
    {
        // The builder comes from a pool and is returned in finally on every path, including the
        // early empty return.
        StringBuilder sb = ObjectPoolSB.GetObject();
        try
        {

            if (string.IsNullOrEmpty(message) || sb == null)
            {
                return string.Empty;
            }

            // Character code 3 in the input is turned into a line break before escaping.
            message = message.Replace('\x03', '\n');


            // The five XML special characters become entities; every other character is copied as
            // is.
            foreach (char c in message)
            {
                switch(c)
                {
                    case '&':
                        sb.Append("&amp;");
                        break;
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '\"':
                        sb.Append("&quot;");
                        break;
                    case '\'':
                        sb.Append("&apos;");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            if (fonding)
            {
                // Each platform newline gains a following tab, matching the tab placed before the
                // body in FoldMessage.
                sb.Replace(Environment.NewLine, _newLineFond);
            }

            return sb.ToString();
        }
        finally
        {
            ObjectPoolSB.Back(sb);
        }
    }


    public static string GetDebugInfo(int level)
    {
        // Frame 0 is GetDebugInfo itself; level counts frames upward from there.
        StackFrame frame = new StackFrame(level, true);
        if (frame == null)
            return string.Empty;
        string FileName = frame.GetFileName();
        // A file name is present only when debug symbols are available. Then the result is
        // Type.Method (File.cs, line); otherwise it is just Type.Method.
        if (FileName != null)
        {
            // FileInfo.Name drops the directory and keeps only the file name.
            FileInfo fileInfo = new FileInfo(frame.GetFileName());
            return string.Format("{0}.{1} ({2}, {3})", frame.GetMethod().ReflectedType.FullName, frame.GetMethod().Name,
                fileInfo.Name, frame.GetFileLineNumber().ToString());
        }
        return string.Format("{0}.{1}", frame.GetMethod().ReflectedType.FullName, frame.GetMethod().Name);
    }
}
