/*
 * Holds the active colour palette and answers colour lookups by name, blending from the previous
 * palette while a one-unit tween runs. Palettes are loaded from Resources on first use, cached in
 * newPalettesDict and given their derived colours by ApplyCalc. A temporary palette can override
 * the persistent one, which is remembered for later restoring. An optional time-of-day schedule
 * picks the persistent palette. Each change raises onCurrentPaletteChanged, flags the globe to
 * check its tiles, and repeats the event for several frames after a change completes.
 */
using System;
using System.Collections.Generic;
using Malee;
using UnityEngine;


public class Palettes : MonoSingleton<Palettes> {

    [HideInInspector]
    public StringNewPaletteDictionary newPalettesDict = new StringNewPaletteDictionary();

    [Reorderable]
    public StringList paletteDefinition;
    public PaletteCalc[] calc;

    [SerializeField][HideInInspector] public string currentPalette = "";

    public delegate void OnCurrentPaletteChanged();
    public event OnCurrentPaletteChanged onCurrentPaletteChanged;

    struct ScheduleElement {
        public int time;
        public string palette;
    }

    List<ScheduleElement> schedule = new List<ScheduleElement>();

    string oldPalette = "";

    /// <summary>
    /// Set on every palette change and cleared by the next GetColor call, so only that call
    /// reapplies the derived colours.
    /// </summary>
    bool recalc;
    bool temporaryPaletteUsed;
    /// <summary>
    /// The number of further frames in which Update raises the change event again.
    /// </summary>
    int invokeFewTimes;

    WPM.WorldMapGlobe map;

    /// <summary>
    /// Returns white when no palette is set or the id is empty, black when the current palette
    /// can't be loaded, and white for a name the palette lacks.
    /// </summary>
    public Color GetColor(string id) {
        if (string.IsNullOrEmpty(currentPalette)) {
            return Color.white;
        }

        if (id == null || id == "") {
            return Color.white;
        }

        var curC = Color.white;
        var oldC = Color.white;

        NewPalette p = null;
        if (!newPalettesDict.ContainsKey(currentPalette)) {
            p = LoadPaletteFromResources(currentPalette);
            if (p == null) {
                return Color.black;
            }
        } else {
            p = newPalettesDict[currentPalette];
            if (p == null) {
                p = LoadPaletteFromResources(currentPalette);

                if (p == null) {
                    return Color.black;
                }
            }
        }

        if (recalc) {
            ApplyCalc(p);
        }

        var c = Color.white;
        if (p.colors.TryGetValue(id, out c)) {
            curC = c;
        }

        // While tweening, the old palette's colour is looked up the same way and blended toward
        // the new one by the tween value, from 0 to 1.
        if (floatTween.tweening) {
            if (!newPalettesDict.ContainsKey(oldPalette)) {
                p = LoadPaletteFromResources(oldPalette);
                if (p == null) {
                    return Color.white;
                }
            } else {
                p = newPalettesDict[oldPalette];
                if (p == null) {
                    p = LoadPaletteFromResources(oldPalette);

                    if (p == null) {
                        return Color.white;
                    }
                }
            }

            if (recalc) {
                ApplyCalc(p);
            }

            c = Color.white;
            if (p.colors.TryGetValue(id, out c)) {
                oldC = c;
            }

            recalc = false;

            return Color.Lerp(oldC, curC, floatTween.currentValue);
        }

        recalc = false;

        return curC;
    }


    NewPalette LoadPaletteFromResources(string palette) {

        // A palette named "night" is loaded from "Palettes/night". Derived colours are written
        // into it before it is cached.
        var p = Resources.Load<NewPalette>("Palettes/" + palette);
        if (p == null) {
            return null;
        }

        ApplyCalc(p);

        newPalettesDict[palette] = p;
        return p;
    }

    public string LastPersistentPalette {
        get {
            return lastPersistentPalette;
        }
    }

    public void SetCurrentPalette(string id, bool instant = false, bool temporary = false, bool force = false) {

        // A persistent request made while a temporary palette is showing is only recorded, so
        // SetLastPersistentPalette can apply it later; force skips this check.
        if (!temporary && temporaryPaletteUsed && !force) {

            lastPersistentPalette = id;
            return;
        }

        recalc = true;

        oldPalette = currentPalette;
        currentPalette = id;

        temporaryPaletteUsed = temporary;

        if (!temporary) {
            lastPersistentPalette = id;
        }

        if (instant) {
            floatTween.Stop();
            CallInvokeEvents();

            if (map == null) {
                map = WPM.WorldMapGlobe.instance;
            }

            if (map != null) {
                map.shouldCheckTiles = true;
            }
        } else {
            // With no instant switch, events are raised by the tween's change and completion
            // handlers rather than here.
            floatTween.Tween(0f, 1f, 1f);
        }
    }

    public void SetCurrentPalette(NewPalette palette, bool instant = false, bool temporary = false, bool force = false) {

        // The test here is whether the current palette differs from the last persistent one,
        // rather than the temporary flag.
        if (!temporary && lastPersistentPalette != currentPalette && !force) {
            lastPersistentPalette = palette.name;
            return;
        }

        recalc = true;

        floatTween.Stop();

        oldPalette = currentPalette;
        currentPalette = palette.name;

        temporaryPaletteUsed = temporary;

        if (!temporary) {
            lastPersistentPalette = palette.name;
        }

        // The given instance is registered under its name, so GetColor uses it without loading
        // from Resources.
        newPalettesDict[palette.name] = palette;

        if (instant) {
            floatTween.Stop();
            CallInvokeEvents();

            if (map == null) {
                map = WPM.WorldMapGlobe.instance;
            }

            if (map != null) {
                map.shouldCheckTiles = true;
            }
        } else {
            floatTween.Tween(0f, 1f, 1f);
        }
    }

    public void SetLastPersistentPalette(bool instant = false) {

        // With a schedule, the palette for the current time is applied instead of the stored one.
        temporaryPaletteUsed = false;

        if (this.schedule.Count > 0) {
            OnTimeChanged(Player.Instance.playerState.GetTimeInt());
        } else {
            SetCurrentPalette(lastPersistentPalette, instant);
        }
    }

    void Update() {

        // While a tween runs, Update only advances it; repeated events start once it completes.
        if (floatTween.tweening) {
            floatTween.Loop();
            return;
        }

        if (invokeFewTimes > 0) {
            InvokeEvents();
            invokeFewTimes--;
        }
    }

    internal void InvokeEvents() {

        if (string.IsNullOrEmpty(currentPalette)) {
            return;
        }

        if (map == null) {
            map = WPM.WorldMapGlobe.instance;
        }

        if (map != null) {
            map.shouldCheckTiles = true;
        }

        onCurrentPaletteChanged?.Invoke();
    }

    void ApplyCalc(NewPalette p) {

        for (int i = 0; i < calc.Length; i++) {
            var c = calc[i];

            var c1 = Color.magenta;
            var c2 = Color.magenta;

            p.colors.TryGetValue(c.val1, out c1);

            // Inverting keeps alpha at 1: (0.2, 0.4, 1) gives (0.8, 0.6, 0). Otherwise delta 0.25
            // between black and white gives 0.25 grey.
            if (c.val2 == "invert") {
                var cal = new Color(1f - c1.r, 1f - c1.g, 1f - c1.b);
                // The result is written into the palette's own dictionary, so derived entries stay
                // on the cached asset.
                p.colors[c.targetValue] = cal;
            } else {
                p.colors.TryGetValue(c.val2, out c2);

                var cal = Color.Lerp(c1, c2, c.delta);
                p.colors[c.targetValue] = cal;
            }
        }
    }


    HashSet<Material> dynamicMaterials = new HashSet<Material>();
    public int DynamicMaterialsCount {
        get {
            return dynamicMaterials.Count;
        }
    }
    public void ApplyPaletteToDynamicMaterial(Material m) {
        dynamicMaterials.Add(m);
    }
    public void RemoveDynamicMaterial(Material m) {
        dynamicMaterials.Remove(m);
    }

    void SetDynamicMaterialColors(Material m, Color dark, Color light) {
        if (m == null) {
            return;
        }

        m.SetColor("_ColorDark", dark);
        m.SetColor("_ColorLight", light);
    }
    public void UpdateDynamicMaterials() {

        if (dynamicMaterials == null || dynamicMaterials.Count == 0) {
            return;
        }

        // Destroyed materials compare equal to null. They are collected and removed after the
        // loop, because a HashSet can't be changed while it is being enumerated.
        var destroyedMats = new List<Material>();

        var mapDark = GetColor("map dark");
        var mapLight = GetColor("map light");

        foreach (var m in dynamicMaterials) {
            if (m == null) {
                destroyedMats.Add(m);
                continue;
            }

            SetDynamicMaterialColors(m, mapDark, mapLight);

        }

        foreach (var m in destroyedMats) {
            RemoveDynamicMaterial(m);
        }
    }

    internal void CallInvokeEvents() {
        InvokeEvents();
        invokeFewTimes = 5;
    }

    FloatTween floatTween = new FloatTween();

    /// <summary>
    /// Each tween step raises the event once and cancels any pending repeats.
    /// </summary>
    void TweenChanged(float t) {
        InvokeEvents();
        invokeFewTimes = 0;
    }
    void TweenCompleted() {
        CallInvokeEvents();
    }

    /// <summary>
    /// Resets the palette state and hooks the tween's change and completion handlers.
    /// </summary>
    public override void Init() {

        currentPalette = "";
        lastPersistentPalette = "";

        floatTween.OnChange += TweenChanged;
        floatTween.OnComplete += TweenCompleted;

        dynamicMaterials.Clear();

        schedule.Clear();
        Debug.Log("palettes init");
    }

    public void ClearDynamicMaterials() {
        dynamicMaterials.Clear();
    }

    void DetachPaletteFromDynamicMaterial(Material m) {

        dynamicMaterials.Remove(m);
    }

    string lastPersistentPalette = "";

    public void OnTimeChanged(int currentTime) {

        if (schedule.Count == 0) {
            return;
        }

        for (int i = 0; i < schedule.Count - 1; i++) {

            var e1 = schedule[i];
            var e2 = schedule[i + 1];

            // Finds the interval with start ≤ time < next start. A time past the last start falls
            // through to the last entry. An active temporary palette is never replaced.
            if (e1.time <= currentTime && currentTime < e2.time) {

                if (currentPalette != e1.palette && !temporaryPaletteUsed) {
                    Debug.Log("Setting palette " + e1.palette + " for time " + currentTime);
                    SetCurrentPalette(e1.palette);
                }

                return;
            }
        }

        var last = schedule[schedule.Count - 1];

        if (currentPalette != last.palette && !temporaryPaletteUsed) {
            Debug.Log("Setting palette " + last.palette + " for time " + currentTime);
            SetCurrentPalette(last.palette);
        }
    }

    public void ClearSchedule() {
        schedule.Clear();
    }

    public void AddScheduleElement(float time, string paletteId) {
        ScheduleElement el;
        el = new ScheduleElement();
        // Time is scaled by 60 and rounded: 6.5 becomes 390.
        el.time = Mathf.RoundToInt(time * 60f);
        el.palette = paletteId;
        schedule.Add(el);
    }
    public void StartSchedule() {

        schedule.Sort((ScheduleElement a, ScheduleElement b) => {
            return a.time.CompareTo(b.time);
        });

        // Needs at least one entry. The latest entry is copied with time 0 to the front, so times
        // before the first start use it. For example, 360 "day" and 1200 "night" become 0 night,
        // 360 day, 1200 night, and time 100 selects night.
        var last = schedule[schedule.Count - 1];
        last.time = 0;

        schedule.Insert(0, last);

        OnTimeChanged(Player.Instance.playerState.GetTimeInt());
    }
}
