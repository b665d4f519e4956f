/*
 * Groups helpers for a Unity client. They format a second count as colon-separated clock text,
 * turn packed RGB integers into Color, map the runtime platform to a client tag and group price
 * digits. They also map UI transforms to screen and world positions through the UI and main
 * cameras. Further helpers XOR byte arrays in place with a fixed repeating key, and coroutines run
 * a callback after a delay, at end of frame, or once a condition holds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

static class Utils
{
    /// <summary>
    /// Shorthand without spaces around the colons and without folding days into hours.
    /// </summary>
    public static string getDateTime(int timeSec, bool days, bool hours, bool minutes, bool seconds, bool showZero)
    {
        return getDateTime(timeSec, days, hours, minutes, seconds, showZero, false, false);
    }

    /// <summary>
    /// Gets the date time.
    /// </summary>
    /// <returns>The date time.</returns>
    /// <param name="timeSec">Time sec.</param>
    /// <param name="days">If set to <c>true</c> days.</param>
    /// <param name="hours">If set to <c>true</c> hours.</param>
    /// <param name="minutes">If set to <c>true</c> minutes.</param>
    /// <param name="seconds">If set to <c>true</c> seconds.</param>
    /// <param name="showZero">If set to <c>true</c> show zero.</param>
    public static string getDateTime(int timeSec, bool days, bool hours, bool minutes, bool seconds, bool showZero, bool addSpace, bool daysToHours)
    {
        string result = string.Empty;
        int timeCounter = timeSec;
        string space = string.Empty;
        if (addSpace)
        {
            space = " ";
        }

        string readableTime = string.Empty;
        // Negative input returns an empty string.
        if (timeSec < 0)
        {
            return readableTime;
        };

        int secInDay = 86400;
        int secInHour = 3600;
        int secInMin = 60;

        // Example: 90061 s gives 1 day, 25 / 3600-hours % 24 = 1 hour, 1501 % 60 = 1 minute and 1
        // second, so all fields with no spaces give "1:01:01:01". With daysToHours the hour
        // becomes 25, and enabling days as well shows that day in both fields.
        int dayCount = timeCounter / secInDay;
        int hourCount = daysToHours ?
        (timeCounter / secInHour % 24 + dayCount * 24) :
        (timeCounter / secInHour % 24);

        int minCount = (timeCounter / secInMin) % 60;
        int secCount = timeCounter % 60;

        // days
        if (days)
        {
            if (dayCount > 0)
            {
                // Days are not zero-padded. A zero day count appears as "00" only with showZero.
                readableTime += dayCount.ToString() + space + ":" + space;
            }
            else
            {
                if (showZero)
                {
                    readableTime += "00" + space + ":" + space;
                }
            }
        }

        // hours
        if (hours)
        {
            if (hourCount > 0)
            {
                if (hourCount > 9)
                {
                    readableTime += hourCount.ToString() + space + ":" + space;
                }
                else
                {
                    readableTime += "0" + hourCount.ToString() + space + ":" + space;
                }
            }
            else
            {
                // A zero hour is still printed when days precede it. Minutes use the same rule
                // after a nonzero hour. Example: 86405 s with all fields and showZero false gives
                // "1:00:05".
                if (showZero || (dayCount > 0))
                {
                    {
                        readableTime += "00" + space + ":" + space;
                    }
                }
            }
        }

        if (minutes)
        {
            if (minCount > 0)
            {
                if (minCount > 9)
                {
                    readableTime += minCount.ToString() + space + ":" + space;
                }
                else
                {
                    readableTime += "0" + minCount.ToString() + space + ":" + space;
                }
            }
            else
            {
                if (showZero || (hourCount > 0))
                {
                    readableTime += "00" + space + ":" + space;
                }
            }
        }

        if (seconds)
        {
            // With timeSec non-negative, secCount is at least 0. Requested seconds are therefore
            // always printed, padded to two digits.
            if (secCount >= 0)
            {
                if (secCount > 9)
                {
                    readableTime += secCount.ToString();
                }
                else
                {
                    readableTime += "0" + secCount.ToString();
                }
            }
            else
            {
                if (showZero || (minCount > 0))
                {
                    readableTime += "00";
                }
            }
        }

        return readableTime;
    }

    public static Color HexToColor(uint c)
    {
        return HexToColor(c, 1.0f);
    }

    public static Color HexToColor(uint c, float a)
    {
        // Only the low 24 bits are used. Example: 0xFF8000 gives r 255, g 128, b 0, which becomes
        // about (1, 0.502, 0) with the given alpha.
        float r = ((c & 0xff0000) >> 16);
        float g = ((c & 0x00ff00) >> 8);
        float b = ((c & 0x0000ff));

        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a);
    }

    public static string ComputeShotSignature(int cmdid)
    {
        return string.Empty;
    }

    public static string GetGameMod()
    {
        // Maps the platform to a client tag. Both editors share "editor", and platforms not listed
        // return "".
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                return "clientios";
            case RuntimePlatform.Android:
                return "clientand";
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                return "clientwin";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXWebPlayer:
                return "clientmac";
            case RuntimePlatform.LinuxPlayer:
                return "clientnix";
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                return "editor";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Formats thousands and millions separated by a whitespace.
    /// </summary>
    /// <param name="price">Price</param>.
    public static string GetFormattedPrice(long price)
    {
        // The "n0" format in the invariant culture groups digits with commas and no decimals:
        // 1234567 gives "1,234,567".
        return price.ToString("n0", CultureInfo.InvariantCulture);
    }

    public static Vector3 GetGuiScreenPosition(Vector3 pos)
    {
        // Moves the origin from the bottom-left pixel to the screen center, then divides by
        // IAppConfig.ScreenCoef to get UI units. GetGuiWorldPosition applies the reverse scaling.
        Vector3 local = (pos - new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f)) / IAppConfig.ScreenCoef;
        return local;
    }

    public static Vector3 GetScreenPosition(Transform child, Transform parent)
    {
        // Walks up from child and sums localPosition until parent is reached. If parent is not an
        // ancestor, the walk stops at the root. Before each node's position is added, the running
        // sum is scaled by that node's localScale, but only when x or y scale exceeds 1. Rotation
        // is not applied.
        Transform currentRoot = child;
        Vector3 controlPos = Vector3.zero;
        while (currentRoot != parent)
        {
            if (currentRoot == null)
            {
                break;
            }

            if (currentRoot.localScale.x > 1.0f || currentRoot.localScale.y > 1.0f)
            {
                controlPos = new Vector3(controlPos.x * currentRoot.localScale.x, controlPos.y * currentRoot.localScale.y, controlPos.z * currentRoot.localScale.z);
            }

            controlPos += currentRoot.localPosition;
            currentRoot = currentRoot.parent;
        }

        return controlPos;
    }

    public static Vector3 GetGuiWorldPosition(Transform guiControlTransform, AppConfig config)
    {
        GameObject cameraGo = Utils3D.FindCamera();
        if (cameraGo != null)
        {
            Camera mainCamera = cameraGo.GetComponent<Camera>();
            Vector3 controlPos = GetScreenPosition(guiControlTransform, Utils3D.FindUiCamera().transform);
            // Turns the UI-space offset back into pixels. It scales by ScreenCoef, adds half the
            // screen width horizontally and adds half of MaxHeight*ScreenCoef vertically rather
            // than half of Screen.height. Depth comes from the main camera's local z. Vector3.zero
            // is returned when no camera is found.
            Vector3 screen = controlPos * IAppConfig.ScreenCoef + new Vector3(Screen.width * 0.5f, IAppConfig.MaxHeight * IAppConfig.ScreenCoef * 0.5f, 0.0f);
            screen.z = mainCamera.transform.localPosition.z;
            Vector3 worldPos = mainCamera.ScreenToWorldPoint(screen);

            return worldPos;
        }
        return Vector3.zero;
    }

    public static Vector3 GetGuiWorldPosition(Transform guiControlTransform, AppConfig config, float coeff)
    {
        GameObject cameraGo = Utils3D.FindCamera();
        if (cameraGo != null)
        {
            Camera mainCamera = cameraGo.GetComponent<Camera>();
            Vector3 controlPos = GetScreenPosition(guiControlTransform, Utils3D.FindUiCamera().transform);
            Vector3 screen = controlPos * IAppConfig.ScreenCoef + new Vector3(Screen.width * 0.5f, IAppConfig.MaxHeight * IAppConfig.ScreenCoef * 0.5f, 0.0f);
            // Same mapping as the other overload, except that the caller supplies the depth passed
            // to ScreenToWorldPoint.
            screen.z = coeff;
            Vector3 worldPos = mainCamera.ScreenToWorldPoint(screen);
            return worldPos;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Fixed key shared by Encrypt and Decrypt. Because XOR undoes itself, Decrypt(Encrypt(x))
    /// restores x.
    /// </summary>
    static byte[] cryptkey = System.Text.Encoding.UTF8.GetBytes("jhf=hjk2k'kh9h saqhk/obc[hg5l78btntbhklfser7tfda3jq]");

    public static byte[] Encrypt(byte[] data)
    {
        return xor(data, cryptkey);
    }

    public static byte[] Decrypt(byte[] data)
    {
        return xor(data, cryptkey);
    }

    static byte[] xor(byte[] array, byte[] key)
    {
        // Changes the caller's array in place and returns that same array. Byte i is XORed with
        // key[i % key.Length], so the key repeats across long inputs.
        int i = 0;
        int j = 0;
        while (i < array.Length)
        {
            array[i] = (byte)(array[i] ^ key[j]);
            i++;
            j = (j + 1) % key.Length;
        }

        return array;
    }

    public static IEnumerator Waiting(float waitingSeconds, System.Action afterCallBack)
    {
        // Adds up Time.deltaTime once per frame, so the wait follows scaled game time. The
        // callback runs on the first frame where the total reaches waitingSeconds. A zero or
        // negative wait runs it at once without yielding.
        float expired = 0.0f;
        while (expired < waitingSeconds)
        {
            expired += Time.deltaTime;
            yield return null;
        }

        if (afterCallBack != null)
        {
            afterCallBack();
        }
    }

    public static IEnumerator WaitingEndOfFrame(System.Action afterCallBack)
    {
        // Waits until rendering of the current frame finishes, then invokes the callback if it is
        // not null.
        yield return new WaitForEndOfFrame();

        if (afterCallBack != null)
        {
            afterCallBack();
        }
    }

    public static IEnumerator WaitConditionCoroutine(System.Func<bool> condition, System.Action f)
    {
        // Checks the condition once per frame and calls f once on the first true result. If the
        // condition is already true, f runs without yielding.
        while (!condition())
        {
            yield return null;
        }
        f();
    }
}
