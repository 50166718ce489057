// Plays the player and the screen: steps frames until the game is idle, prints what is visible
// (texts, then numbered buttons a player can click) and clicks or presses keys as typed commands ask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// Game time the screen must stay unchanged for the game to count as idle.
    public const float Quiet = 4f;
    const float MaxSettle = 120f;

    /// Reads commands (click N|TEXT, key NAME, wait S, screen, quit), printing the screen after each line.
    public static void Run(TextReader input, TextWriter output)
    {
        Settle();
        output.WriteLine(Screen());
        string line;
        while (!UnityHost.quitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "")
                continue;
            output.WriteLine("> " + line);
            // Commands joined by ';' run one after another (e.g. `click 2; wait 1; key F`); the screen is settled after
            // the last, unless it is a wait, which shows the screen as it is then (a line typing in, say).
            string verb = null;
            foreach (var command in line.Split(';'))
            {
                var parts = command.Trim().Split(' ', 2);
                var arg = parts.Length > 1 ? parts[1].Trim() : "";
                verb = parts[0].ToLowerInvariant();
                switch (verb)
                {
                    case "quit":
                        return;
                    case "click":
                        if (!Click(arg))
                            output.WriteLine("no button to click: " + arg);
                        break;
                    case "key":
                        if (!Enum.TryParse(arg, true, out KeyCode key))
                        {
                            output.WriteLine("no such key: " + arg);
                            break;
                        }
                        Press(key);
                        break;
                    case "wait":
                        UnityHost.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "screen":
                        break;
                    default:
                        output.WriteLine("commands: click N|TEXT, key NAME, wait S, screen, quit");
                        break;
                }
            }
            if (verb != "wait")
                Settle();
            output.WriteLine(UnityHost.quitRequested ? "(quit)" : Screen());
        }
    }

    /// Steps frames until the screen has not changed for Quiet seconds, or until new choices or a
    /// new chevron can be clicked and have stayed so for half a second with no line typing in (the
    /// game waits for the player there, or, while travelling, would go on without them).
    public static void Settle(float quiet = Quiet)
    {
        var last = Screen();
        var before = Choices();
        var choices = before;
        float still = 0, choicesStill = 0, total = 0;
        while (still < quiet && total < MaxSettle && !UnityHost.quitRequested)
        {
            UnityHost.Step(3);
            still += 3 * UnityHost.FrameTime;
            choicesStill += 3 * UnityHost.FrameTime;
            total += 3 * UnityHost.FrameTime;
            var now = Screen();
            if (now != last)
            {
                still = 0;
                last = now;
            }
            var nowChoices = Choices();
            if (!nowChoices.SequenceEqual(choices))
            {
                choicesStill = 0;
                choices = nowChoices;
            }
            else if (choicesStill >= .5f && choices.Except(before).Any() && !Typing())
                break;
        }
    }

    // A story line is still to type in (the game goes on, though it may offer choices on the map meanwhile).
    static bool Typing() => UnityEngine.Object.FindObjectsOfType<ContentView>().Any(v => v.isTyping);

    // The clickable story choices and chevrons, each as its object and label.
    static List<string> Choices()
    {
        return Buttons().Where(b => b.GetComponent<StoryElementView>() != null).Select(b => b.GetInstanceID() + " " + Label(b)).ToList();
    }

    /// Which keys press which input button: Unity's default input settings put Return, keypad Enter
    /// and Space on Submit and Escape on Cancel; the game's own settings (keys no debug hotkey uses)
    /// put P on Pause, Escape on Debug/Pause (a pause outside debug builds), F on Skip, I on Inventory.
    static readonly (KeyCode key, string button)[] InputButtons = {
        (KeyCode.Return, "Submit"), (KeyCode.KeypadEnter, "Submit"), (KeyCode.Space, "Submit"), (KeyCode.Escape, "Cancel"),
        (KeyCode.P, "Pause"), (KeyCode.Escape, "Debug/Pause"), (KeyCode.F, "Skip"), (KeyCode.I, "Inventory"),
    };

    /// A key held for one frame, with the input buttons it presses.
    public static void Press(KeyCode key)
    {
        UnityHost.PressKey(key);
        foreach (var (k, button) in InputButtons)
            if (k == key)
                UnityHost.PressButton(button);
        UnityHost.Step();
    }

    /// Clicks button (or slider) N of the screen, or the first whose label is (or else contains) the text,
    /// with the pointer events a mouse click sends. Waits up to 10 s for it to become clickable.
    public static bool Click(string what)
    {
        for (float t = 0; t < 10 && !UnityHost.quitRequested; t += UnityHost.FrameTime)
        {
            var buttons = Buttons();
            Selectable b = null;
            if (int.TryParse(what, out var n))
                b = n >= 1 && n <= buttons.Count ? buttons[n - 1] : null;
            else
                b = buttons.FirstOrDefault(x => string.Equals(Label(x), what, StringComparison.OrdinalIgnoreCase))
                    ?? buttons.FirstOrDefault(x => Label(x).IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            if (b != null)
            {
                var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                var go = b.gameObject;
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                return true;
            }
            UnityHost.Step();
        }
        return false;
    }

    /// The screen: visible texts in drawing order, then the buttons and sliders (with their value) a player can click.
    public static string Screen()
    {
        var sb = new StringBuilder();
        foreach (var t in Texts())
            sb.AppendLine(t);
        int i = 0;
        foreach (var b in Buttons())
            sb.AppendLine($"[{++i}] {Label(b)}" + (b is Slider s ? $": {s.value:0.##}" : ""));
        return sb.ToString();
    }

    /// Visible texts that are not the label of a button or slider a player can click.
    public static List<string> Texts()
    {
        var result = new List<string>();
        Walk(result.Clear, (go, alpha, interactable, inButton) => {
            if (inButton || alpha <= 0)
                return;
            var s = TextOf(go);
            if (s != "")
                result.Add(s);
        });
        return result;
    }

    /// Buttons and sliders a player can click: active, visible, interactable, in groups that take clicks.
    public static List<Selectable> Buttons()
    {
        var result = new List<Selectable>();
        Walk(result.Clear, (go, alpha, interactable, inButton) => {
            var b = Clickable(go, alpha, interactable);
            if (b != null)
                result.Add(b);
        });
        return result;
    }

    static Selectable Clickable(GameObject go, float alpha, bool interactable)
    {
        var b = (Selectable)go.GetComponent<Button>() ?? go.GetComponent<Slider>();
        return b != null && b.enabled && b.interactable && interactable && alpha > 0 ? b : null;
    }

    public static string Label(Selectable b)
    {
        var texts = b.GetComponentsInChildren<Transform>().Select(t => TextOf(t.gameObject)).Where(s => s != "");
        var label = string.Join(" ", texts).Replace("\n", " ");
        return label != "" ? label : b.gameObject.name.Replace("(Clone)", "").Trim();
    }

    static string TextOf(GameObject go)
    {
        string s = null;
        var tmp = go.GetComponent<TMP_Text>();
        if (tmp != null && tmp.enabled)
            s = Typed(tmp) ?? tmp.text;
        var text = go.GetComponent<Text>();
        if (text != null && text.enabled)
            s = text.text;
        return s == null ? "" : Regex.Replace(s, "<[^>]*>", "").Trim();
    }

    // The characters a typing effect has shown so far (up to the first past maxVisibleCharacters or with vertex
    // alpha 0), or null when all are shown.
    static string Typed(TMP_Text tmp)
    {
        var info = tmp.textInfo;
        int shown = 0;
        while (shown < info.characterCount && shown < tmp.maxVisibleCharacters && info.characterInfo[shown].color.a > 0)
            shown++;
        return shown < info.characterCount ? tmp.GetParsedText().Substring(0, shown) : null;
    }

    // Visits active objects in the order they are drawn: canvases by sorting order (roots, and nested
    // canvases that override sorting, in hierarchy order within one order), each depth first, with the
    // group alpha and interactability above them and whether a clickable button or slider holds them;
    // a screen-covering panel that is fully visible (Scene.Covers) hides what was drawn before it.
    static void Walk(Action cover, Action<GameObject, float, bool, bool> visit)
    {
        var layers = new List<(int order, Action walk)>();
        void Layer(Transform t, float alpha, bool interactable, bool inButton)
        {
            var canvas = t.GetComponent<Canvas>();
            layers.Add((canvas != null ? canvas.sortingOrder : 0, () => Walk(t, alpha, interactable, inButton, cover, visit, Layer)));
        }
        foreach (var root in UnityHost.AllObjects.Where(g => g.transform.parent == null).ToList())
            Layer(root.transform, 1, true, false);
        while (layers.Count > 0)
        {
            var next = layers.MinBy(l => l.order);
            layers.Remove(next);
            next.walk();
        }
    }

    static void Walk(Transform t, float alpha, bool interactable, bool inButton, Action cover, Action<GameObject, float, bool, bool> visit,
        Action<Transform, float, bool, bool> layer)
    {
        var go = t.gameObject;
        if (!go.activeSelf)
            return;
        foreach (var g in go.GetComponents<CanvasGroup>())
        {
            if (g.ignoreParentGroups)
            {
                alpha = 1;
                interactable = true;
            }
            alpha *= g.alpha;
            interactable &= g.interactable && g.blocksRaycasts;
        }
        if (alpha >= 1 && Scene.Covers.Contains(go))
            cover();
        visit(go, alpha, interactable, inButton);
        inButton |= Clickable(go, alpha, interactable) != null;
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            var canvas = child.GetComponent<Canvas>();
            if (canvas != null && canvas.overrideSorting)
                layer(child, alpha, interactable, inButton);
            else
                Walk(child, alpha, interactable, inButton, cover, visit, layer);
        }
    }
}
