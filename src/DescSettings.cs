/*
 * Holds per-description display settings that are editable in the Unity inspector and can be
 * overridden from text arguments through Parse. Each Parse call takes one name/value pair, matches
 * the trimmed, lower-cased name against known keys and sets a single field. Unknown names are
 * silently ignored. Numbers are parsed with the invariant culture, so a dot is always the decimal
 * separator regardless of device locale.
 */
using System;
using System.Globalization;
using UnityEngine;

[Serializable]
public class DescSettings
{
    public EDescStyle style;

    [HideInInspector]
    public bool immediate;

    /// <summary>
    /// Set only by the beforedest argument, as the t of a location parsed by the game state.
    /// </summary>
    [HideInInspector]
    public float showInTravelAt;

    /// <summary>
    /// x holds the latitude offset and y the longitude offset, matching offsetlat and offsetlon in
    /// Parse.
    /// </summary>
    public Vector2 offsetLatLon = Vector2.zero;
    public Vector2 offsetUI = Vector2.zero;
    public Vector2 offsetUIVert = Vector2.zero;

    public bool showWithRoute = true;
    public bool showLabelInTravel = true;

    public DescriptionWidget.TextAlignment textAlignment = DescriptionWidget.TextAlignment.bottom;
    public RectOffset textOffset = new RectOffset();

    [Header("Vertical layout settings")]
    public bool showIfNoChoicesOnScreen = true;
    public bool showInVerticalLayout = true;
    public bool disableGrayingWithDistance;

    [HideInInspector]
    public string attachedToPath = "";

    public void Parse(string arg, string value)
    {
        // Only the name is normalized; values are compared case-sensitively, so "True" does not
        // count as true for the boolean keys.
        arg = arg.Trim().ToLower();
        if (arg == "style")
        {
            // Enum.Parse here is case-sensitive and throws when the value is not a member of
            // EDescStyle.
            style = (EDescStyle) Enum.Parse(typeof(EDescStyle), value);
            return;
        }

        if (arg == "offsetlon")
        {
            offsetLatLon.y = Single.Parse(value, CultureInfo.InvariantCulture);
            return;
        }
        if (arg == "offsetlat")
        {
            offsetLatLon.x = Single.Parse(value, CultureInfo.InvariantCulture);
            return;
        }
        if (arg == "offsetx")
        {
            offsetUI.x = Single.Parse(value, CultureInfo.InvariantCulture);
            return;
        }
        if (arg == "offsety")
        {
            offsetUI.y = Single.Parse(value, CultureInfo.InvariantCulture);
            return;
        }
        if (arg == "offsetx-vert")
        {
            offsetUIVert.x = Single.Parse(value, CultureInfo.InvariantCulture);
            return;
        }
        if (arg == "offsety-vert")
        {
            offsetUIVert.y = Single.Parse(value, CultureInfo.InvariantCulture);
            return;
        }

        if (arg == "immediate")
        {
            immediate = value == "true" || value == "1";
            return;
        }

        if (arg == "path")
        {
            attachedToPath = value;
            return;
        }

        if (arg == "showintravel")
        {
            showLabelInTravel = value == "1" || value == "true";
            return;
        }

        if (arg == "disablegraying")
        {
            disableGrayingWithDistance = value == "1" || value == "true";
            return;
        }

        if (arg == "beforedest")
        {
            // The value is a number of seconds turned into a location phrase; for example "5"
            // becomes "5s before @to", and the parsed location's t is stored.
            var loc = MonoSingleton<Main>.Instance.gameState.ParseTextLocation(value + "s before @to");
            showInTravelAt = loc.t;
        }
    }
}
