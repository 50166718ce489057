// The story's markup as the game reads it: coordinates, label and route settings, path locations, the
// ^"…" margin and @output tags of a line, and the cost tags of a choice.
using UnityEngine;
using Xunit;

public class ParsingTests
{
    [Fact]
    public void LatLonWrapsAndLerpsTheShortWayOverTheDateLine()
    {
        // 190 wraps by one turn: 190 − 360 = −170.
        Assert.Equal(-170f, new LatLon(10f, 190f).lon);
        // From 170 to −170 the short way is 20 degrees across the date line; three quarters of it
        // is 170 + 15 = 185, which wraps to −175.
        Assert.Equal(-175f, LatLon.Lerp(new LatLon(0f, 170f), new LatLon(0f, -170f), .75f).lon, 3);
    }

    [Fact]
    public void LatLonKeepsThePolesAndWrapsWestOfTheDateLine()
    {
        // Latitude 90 stays as it is, with no wrap at the pole.
        Assert.Equal(90f, new LatLon(90f, 0f).lat);
        // −190 + 360 = 170.
        Assert.Equal(170f, new LatLon(0f, -190f).lon);
        var set = new LatLon();
        // Set goes through the same wrap as the constructor, giving (90, 170).
        set.Set(90f, -190f);
        Assert.Equal(new LatLon(90f, 170f), set);
    }

    [Fact]
    public void LocationsReadAsLatLonPairsOrKnownNames()
    {
        // A leading space is allowed and a comma splits latitude from longitude.
        Assert.Equal(new Vector2(13.75f, 100.5f), GameState.GetLatLonFromString(" 13.75, 100.5"));
        // A colon also splits the pair, and both parts may be negative.
        Assert.Equal(new Vector2(-33.9f, 18.4f), GameState.GetLatLonFromString("-33.9:18.4"));
        // locationDict is static, so this entry outlives the test and other tests see it.
        GameState.locationDict["@hotel"] = new LatLon(14.5f, 100.25f);
        Assert.Equal(new Vector2(14.5f, 100.25f), GameState.GetLatLonFromString("@hotel"));
        // An unknown name, with the second argument false, gives the zero vector.
        Assert.Equal(Vector2.zero, GameState.GetLatLonFromString("nowhere", false));
    }

    [Fact]
    public void LabelSettingsParseEachArgument()
    {
        var settings = new DescSettings();
        // Each pair goes through Parse on its own; "Style" in capitals still sets the style, and
        // "1" and "true" both read as true.
        foreach (var (arg, value) in new[] { ("Style", "mappin"), ("offsetlat", "1.5"), ("offsetlon", "-2"), ("offsety-vert", "30"),
            ("immediate", "1"), ("showintravel", "false"), ("disablegraying", "true"), ("path", "train") })
            settings.Parse(arg, value);

        Assert.Equal(EDescStyle.mappin, settings.style);
        // offsetlat fills x and offsetlon fills y.
        Assert.Equal(new Vector2(1.5f, -2f), settings.offsetLatLon);
        // offsety-vert sets only the y of the vertical UI offset, so x stays 0.
        Assert.Equal(new Vector2(0f, 30f), settings.offsetUIVert);
        Assert.True(settings.immediate);
        Assert.False(settings.showLabelInTravel);
        Assert.True(settings.disableGrayingWithDistance);
        Assert.Equal("train", settings.attachedToPath);
    }

    [Fact]
    public void LabelOffsetsReadDecimalPointsUnderACommaCulture()
    {
        var settings = new DescSettings();
        // Only the parse runs under the comma culture; the value is checked after the culture is
        // restored.
        UnderADecimalComma(() => settings.Parse("offsetlat", "0.5"));
        Assert.Equal(.5f, settings.offsetLatLon.x);
    }

    // Runs the code under a culture that writes decimals with a comma, then puts the culture back.
    internal static void UnderADecimalComma(Action run)
    {
        // Keeps the current culture so the finally block can put it back even when run throws,
        // leaving later tests on the original culture.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { run(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void RouteDurationReadsHoursAndMinutes()
    {
        var settings = new LineSettings();
        // "2,30" reads as hours and minutes: 2 + 30/60 = 2.5.
        settings.Parse("duration", "2,30");
        // Hex ff8000 gives channels 255, 128 and 0, that is 1, 128/255 and 0 as floats.
        settings.Parse("color", "ff8000");

        Assert.Equal(2.5f, settings.duration);
        Assert.Equal(new Color(1f, 128f / 255f, 0f), settings.color);
    }

    [Fact]
    public void PathLocationsAreInMetresWithOrWithoutATrip()
    {
        Rig.Build();
        var game = Main.Instance.gameState;
        // With no trip on the game object, @current sits at distance 0.
        Assert.Equal(0f, game.ParseTextLocation("@current").dist);

        // Adding a PathMovement gives the game a trip, which the "after @from" location below is
        // measured along.
        var trip = game.gameObject.AddComponent<PathMovement>();
        trip.path = new PathDesc(new LineSettings(), new[] { new LatLon(13.7563f, 100.5018f), new LatLon(14.3532f, 100.5689f) });
        var loc = game.ParseTextLocation("2km after @from");
        // 2km becomes 2000 metres.
        Assert.Equal(2000f, loc.dist);
        // t is the same point as a fraction of the path: t × length equals dist, to one decimal.
        Assert.Equal(loc.dist, loc.t * trip.path.length, 1);
    }

    [Fact]
    public void LineSplitsIntoMarginOutputTagParamsAndText()
    {
        // The ^"…" part becomes the margin tag, the @ word becomes the output tag, its parameters
        // split on colons, and the rest becomes the content.
        GameState.ParseChoiceOrContent("^\"Cheaper by night\" @bkk:near=5:price=20 Take the night bus", out var choice);
        Assert.Equal("Cheaper by night", choice.marginTag);
        Assert.Equal("@bkk", choice.outputTag);
        Assert.Equal(new[] { "near=5", "price=20" }, choice.outputTagParams);
        Assert.Equal("Take the night bus", choice.content);

        GameState.ParseChoiceOrContent("The bus leaves at nine.", out var line);
        Assert.Null(line.marginTag);
        // A plain line has no margin tag and defaults to the @story output.
        Assert.Equal("@story", line.outputTag);
        Assert.Equal("The bus leaves at nine.", line.content);
    }

    [Fact]
    public void PricedChoicesTooDearAreDroppedAndNoMoneyShowsOnlyWhenAllAre()
    {
        Rig.Build();
        // With credit off, a price above the money held is one the traveller cannot pay.
        Player.Instance.playerState.allowCredit = false;
        Player.Instance.playerState.Money = 20f;
        int priced = 0, removed = 0;

        // 30 is more than the 20 held, so the choice is dropped.
        Assert.False(Choice().ApplyBehaviour("@choices", new[] { "price=30" }, ref priced, ref removed));
        var cheap = Choice();
        Assert.True(cheap.ApplyBehaviour("@choices", new[] { "price=15" }, ref priced, ref removed));
        // The money badge joins the euro sign and the amount with a hair space (U+200A).
        Assert.Equal("€\u200A15", Badge(cheap.costWidget_money));
        // With the counters as the two priced choices left them, the no-money choice is dropped.
        Assert.False(Choice().ApplyBehaviour("@choices", new[] { "no-money" }, ref priced, ref removed));

        // Equal counters are the case where every priced choice was removed, and then the no-money
        // choice shows.
        priced = removed = 1;
        Assert.True(Choice().ApplyBehaviour("@choices", new[] { "no-money" }, ref priced, ref removed));
    }

    [Fact]
    public void TimeTagsShowTheirCostInDaysHoursOrMinutes()
    {
        Rig.Build();
        int priced = 0, removed = 0;
        // Fractions of an hour show as minutes (0.25 h is 15 min), whole hours drop the minutes,
        // text after ! stays off the badge, and hiddenhours shows an empty badge.
        foreach (var (tag, badge) in new[] { ("hours=2.5", "+2 hrs 30 min"), ("hours=3", "+3 hrs"), ("hours=0.25", "+15 min"),
            ("minutes=40!late", "+40 min"), ("days=2", "+2 days"), ("hiddenhours=5", "") })
        {
            var choice = Choice();
            Assert.True(choice.ApplyBehaviour("@choices", new[] { tag }, ref priced, ref removed));
            Assert.Equal(badge, Badge(choice.costWidget_time));
        }
    }

    // A choice with its four cost badges, as the choice prefab holds them (not awake: no story view).
    static ChoiceView Choice()
    {
        var go = new GameObject("choice");
        go.SetActive(false);
        var choice = go.AddComponent<ChoiceView>();
        choice.textmp = go.AddComponent<TMPro.TextMeshProUGUI>();
        // The four badges sit under one costs child, as the prefab holds them.
        var costs = new GameObject("costs").transform;
        costs.SetParent(go.transform, false);
        choice.costWidget_money = Widget(costs);
        choice.costWidget_time = Widget(costs);
        choice.costWidget_stress = Widget(costs);
        choice.costWidget_energy = Widget(costs);
        return choice;
    }

    static ChoiceCostWidget Widget(Transform costs)
    {
        // Each widget gets a CanvasGroup and a text child, which Badge reads.
        var go = new GameObject("cost", typeof(CanvasGroup));
        new GameObject("text").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(go.transform, false);
        var widget = go.AddComponent<ChoiceCostWidget>();
        go.transform.SetParent(costs, false);
        return widget;
    }

    /// <summary>
    /// The true argument includes inactive objects, which is needed because every choice built here
    /// stays inactive.
    /// </summary>
    static string Badge(ChoiceCostWidget widget) => widget.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text;
}
