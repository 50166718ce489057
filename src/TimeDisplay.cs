/*
 * Shows an in-game clock, either as 12-hour time or as a named period of the day. Awake routes the
 * tween's change event to ChangeTime, hides the display and builds the default schedule. SetTime
 * either animates from the displayed time with a tween stepped in Update, or jumps straight to the
 * new time. Times are given in hours, while schedule entries are kept in minutes of the day.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TimeDisplay : MonoBehaviour
{
    public static bool allowExactTime = true;
    public static bool showExactTime = true;

    public TextMeshProUGUI TimeText;

    struct ScheduleElement {
        public int time;
        public string description;
    }

    List<ScheduleElement> schedule = new List<ScheduleElement>();

    FloatTween timeTween = new FloatTween();
    float displayedTime;
    float targetTime;

    void Awake() {
        timeTween.OnChange += new TypeTween<float>.OnChangeEvent(ChangeTime);
        Hide();

        ClearSchedule();
        AddScheduleElement(4f, "Morning");
        AddScheduleElement(11f, "Midday");
        AddScheduleElement(14f, "Afternoon");
        AddScheduleElement(18f, "Evening");
        AddScheduleElement(22f, "Late night");
        StartSchedule();
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    void ChangeTime(float time) {
        displayedTime = time;

        // Wraps to the 0–24 hour range, so 25.5 becomes 1.5.
        time %= 24f;
        if (showExactTime)
        {
            int hourOfDay = Mathf.FloorToInt(time);
            // Minutes that round to 60 carry into the hour. For example, 13.999 becomes 14:00 and
            // shows "2:00 PM".
            int minutes = Mathf.RoundToInt((time % 1f) * 60);
            if (minutes == 60) {
                minutes = 0;
                hourOfDay = (hourOfDay + 1) % 24;
            }
            // Hours 0 and 12 both display as 12.
            int hour = hourOfDay % 12;
            if (hour == 0) {
                hour = 12;
            }
            TimeText.text = string.Format("{0}:{1:00} {2}", hour, minutes, (hourOfDay < 12) ? "AM" : "PM");
        }
        else
        {
            var timeMinutes = Mathf.RoundToInt(time * 60);
            TimeText.text = GetTimeOfTheDay(timeMinutes);
        }
    }

    public void SetTime(float time) {
        // When the target is unchanged, the display is refreshed only if no tween is running, so a
        // running animation is not interrupted.
        if (time == targetTime) {
            if (!timeTween.tweening) {
                ChangeTime(time);
            }
            return;
        }

        // Only animates forward jumps of more than 0.1 hours, only while exact time is shown and
        // no tween is running. Every other case stops the tween and jumps.
        if (!timeTween.tweening && (time - displayedTime) > 0.1f && showExactTime)
        {
            timeTween.Tween(displayedTime, time, 2f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            targetTime = time;
        }
        else
        {
            timeTween.Stop();
            ChangeTime(time);
            targetTime = time;
        }        
    }

    void Update() {
        if (timeTween.tweening) {
            timeTween.Loop();
        }
    }

    /// <summary>
    /// Returns the first entry whose range [time, next time) contains the given minute, and returns
    /// the last entry past the final boundary. With the defaults, 600 minutes falls in Morning, and
    /// 120 falls in the Late night entry copied to 0.
    /// </summary>
    public string GetTimeOfTheDay(int currentTime) {
        if (schedule.Count == 0)
        {
			return "[undefined]";
        }
        for(int i = 0; i<schedule.Count - 1; i++)
        {
            var first = schedule[i];
            var second = schedule[i + 1];
            if (first.time <= currentTime && currentTime < second.time)
            {
                return first.description;
            }
        }
        return schedule[schedule.Count - 1].description;
    }

    public void ClearSchedule() {
        schedule.Clear();
    }

    public void AddScheduleElement(float time, string description) {
        ScheduleElement e;
        e = new ScheduleElement();
        // Converts hours to minutes, so 4 becomes 240.
        e.time = Mathf.RoundToInt(time * 60);
        e.description = description;
        schedule.Add(e);
    }

    /// <summary>
    /// Sorts the entries, then copies the latest one to minute 0, so times after midnight and
    /// before the first boundary use the last period. It needs at least one entry and should run
    /// once, after all entries are added.
    /// </summary>
    public void StartSchedule() {
        schedule.Sort(delegate(ScheduleElement a, ScheduleElement b) { return a.time.CompareTo(b.time); });

        ScheduleElement n = schedule[schedule.Count - 1];
        n.time = 0;
        schedule.Insert(0, n);
    }
}
