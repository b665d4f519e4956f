using System;
using UnityEngine;

/// <summary>
/// Scene object on the island whose children stand for the days of the week, named Monday to
/// Sunday. UpdateState, run when the camera arrives at the island, shows today's child and hides
/// the others.
/// </summary>
internal class DailyMonitor : MonoBehaviour
{
    public void UpdateState()
    {
        string today = DateTime.Now.DayOfWeek.ToString();
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(child.name == today);
        }
    }
}
