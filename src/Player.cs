/*
 * Keeps the player's state and shows it in the on-screen HUD. Init creates a fresh PlayerState,
 * registers the HUD widgets with SimpleNotifier and sets the energy and stress icon sprites from
 * Prefabs. Most PlayerState setters call back into SetResourcesInUI, so the HUD follows every
 * change made by code or by Ink script through the functions bound in BindInkFunctions. Update
 * runs each frame: it can redraw the location as live degree/minute coordinates, and it watches
 * the mood text so a change can be posted to the story buffer. Serialize saves and restores the
 * state together with the UI-only location settings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using TMPro;
using Ink.Runtime;

public class Player  : MonoSingleton<Player> {

    /// <summary>
    /// PlayerState is a struct, so changes only persist when made through this field, as the Ink
    /// lambdas below do; changes made to a copied local would be lost.
    /// </summary>
    public PlayerState playerState;

    public TextMeshProUGUI		MoodText;
    public TextMeshProUGUI		MoneyText;
    public TimeDisplay			timeDisplay;
    public TextMeshProUGUI		DateText;
    public TextMeshProUGUI		LocationText;
    public Image				energyBar;
    public Image				stressBar;
    public TextMeshProUGUI		StoryDescText;

    public Graphic energyText, energyIcon;
    public Graphic stressText, stressIcon;

    /// <summary>
    /// Set only by SetUILocation or by loading; while true, Update overwrites LocationText every
    /// frame.
    /// </summary>
    bool				showLocationAsCoordinates = false;
    public bool			stressInverted = false;
    public bool			energyInverted = false;


    /// <summary>
    /// State is created before any widget is registered, because PlayerState setters call
    /// SetResourcesInUI, which reads these widgets.
    /// </summary>
    public override void Init() {
	    playerState = new PlayerState();
  	    playerState.Init();
	    StoryDescText.text = "";
	    SimpleNotifier.Add( MoodText );
	    SimpleNotifier.Add( MoneyText );
	    SimpleNotifier.Add( DateText );
	    SimpleNotifier.Add( energyBar, energyText, energyIcon );
	    SimpleNotifier.Add( stressBar, stressText, stressIcon );
	    SimpleNotifier.Add( StoryDescText );
	    // Every Image under each icon object gets the shared sprite, so all nested copies match.
	    var prefabs = Prefabs.Instance;
        foreach( var im in energyIcon.GetComponentsInChildren<Image>() )
            im.sprite = prefabs.energyIcon;
		foreach( var im in stressIcon.GetComponentsInChildren<Image>() )
            im.sprite = prefabs.stressIcon;
	}

    /// <summary>
    /// Keys are read back in the order they are written, so the save and load paths stay symmetric.
    /// The location is saved from the label text, not from a separate field.
    /// </summary>
    public void Serialize(Serializer s) {
    	s.BeginGroup( "Player" );
    	playerState.Serialize( s );
    	var locationStr = LocationText.text;
    	s.Serialize( "uiLocation", ref locationStr );
    	s.Serialize( "showLocationAsCoordinates", ref showLocationAsCoordinates );
    	s.Serialize( "lastEmotionalState", ref lastEmotionalState );
		// The location is applied only after the flags above have been read, so SetUILocation can
		// set showLocationAsCoordinates from the loaded text.
		if( s.IsLoading )
		    SetUILocation( locationStr );
	    s.EndGroup();
		// Refreshes the HUD only after the whole group has been read, so bars and text come from
		// fully restored state.
		if( s.IsLoading )
 	   	 	SetResourcesInUI();
	}

    /// <summary>
    /// The special value "coordinates" only sets the flag and leaves the label to Update; any other
    /// value becomes an upper-cased place name, e.g. "paris" shows as "PARIS".
    /// </summary>
    public void SetUILocation( string val ) {
    	if( val == "coordinates" ){
    		showLocationAsCoordinates = true;
    		return;
    	}
    	showLocationAsCoordinates = false;
		LocationText.text = val.ToUpper();
		SetResourcesInUI();
	}

    void Update() {
		if( showLocationAsCoordinates ) {
			// The globe's shared converter is reconfigured on every call; fields are set before
			// Convert, which fills in the to* outputs.
			var unitConverter = WPM.WorldMapGlobe.instance.calc;
			var dd = Main.Instance.gameState.playerLocation;
			unitConverter.fromUnit = WPM.UNIT_TYPE.DecimalDegrees;
			unitConverter.fromLatDec = dd.lat;
			unitConverter.fromLonDec = dd.lon;
			unitConverter.Convert();
			// Absolute degrees are used because the cardinal letters (N/S, E/W) already carry the
			// sign.
			string locStr = string.Format( "{0}°{1}'{3}  {4}°{5}'{7}",
				Mathf.Abs(unitConverter.toLatDegree),
				unitConverter.toLatMinute,
				unitConverter.toLatSeconds,
				unitConverter.toLatCardinal,
				Mathf.Abs(unitConverter.toLonDegree),
				unitConverter.toLonMinute,
				unitConverter.toLonSecond,
				unitConverter.toLonCardinal
				);
			LocationText.text = locStr;
		}
		// Update emotional state if changed
		if( MoodText.text != lastEmotionalState ) {
			// An empty lastEmotionalState means no mood has been seen yet, so the first mood shown
			// is recorded without posting a change message.
			if (Settings.Instance.showEmotionalStatesChanges && lastEmotionalState != "") {
				ShowChangeEmotionalState( lastEmotionalState, MoodText.text );
			}
			// Stores the title-cased UI text, not the raw state, because that is what the
			// comparison above uses.
			lastEmotionalState = MoodText.text;
		}
    }

    /// <summary>
    /// Maps values from 0 to 100 onto fill amounts from 0.075 to 0.975, so a bar is never fully
    /// empty or full. For example, energy 50 gives 0.5*0.9+0.075 = 0.525; inverted, energy 100
    /// gives 0.075.
    /// </summary>
    public void SetResourcesInUI(){
        timeDisplay.SetTime( playerState.GetTimeFloat() );
        MoneyText.text = playerState.GetMoneyString( playerState.Money, true );
        DateText.text = playerState.GetDateString();

        float eFill = energyInverted ? (1.0f - playerState.Energy/100f)*0.9f + 0.075f 
									 :  playerState.Energy/100f*0.9f + 0.075f;
        float sFill = stressInverted ? (1.0f - playerState.Stress/100f)*0.9f + 0.075f 
									 :  playerState.Stress/100f*0.9f + 0.075f;
        energyBar.fillAmount = eFill; 
        stressBar.fillAmount = sFill;

        // Invariant title casing turns "peaceful" into "Peaceful"; Update detects mood changes
        // from this text.
        TextInfo myTI = CultureInfo.InvariantCulture.TextInfo;
        MoodText.text = myTI.ToTitleCase( playerState.GetEmotionalState() );
    }


    /// <summary>
    /// Serialized with the player, so a loaded game does not report the restored mood as a change.
    /// </summary>
    string lastEmotionalState = "";
    void ShowChangeEmotionalState( string old, string current ){
    	// The message is only queued when a ContentView exists under the story content, so nothing
    	// is buffered while no story view is shown.
    	if( Main.Instance.gameState.storyLayout.contentParent.GetComponentInChildren<ContentView>() == null ) return;
    	Main.Instance.gameState.storyBuffer.Add( 
    		string.Format("INFO:({0} → {1})", old, current) );
    }

    void setMoney(float v) {
    	playerState.Money = v;
    }

    /// <summary>
    /// Exposes state to Ink script by name. Setters go through PlayerState properties, so they
    /// clamp values, play sounds and refresh the HUD.
    /// </summary>
    public void BindInkFunctions( Story story ){
        story.BindExternalFunction<float>( "setEnergy", ((float v) => { playerState.Energy = v; }) );
        story.BindExternalFunction<float>( "addEnergy", ((float v) => { playerState.Energy += v; }) );
        story.BindExternalFunction<float>( "setStress", ((float v) => { playerState.Stress = v; }) );
        story.BindExternalFunction<float>( "addStress", ((float v) => { playerState.Stress += v; }) );

		story.BindExternalFunction<float>( "setTimeFloat", ((float f) => { playerState.SetTime( f ); }) );
		story.BindExternalFunction<int,int>( "setTime", ((int h, int m) => { playerState.SetTime( h, m ); }) );
		story.BindExternalFunction<float>( "addTimeFloat", ((float f) => { playerState.AddTime( f ); }) );
		story.BindExternalFunction<int,int>( "addTime", ((int h, int m) => { playerState.AddTime( h, m ); }) );
		story.BindExternalFunction<int>( "addDays", ((int d) => { playerState.AddDays( d ); }) );

		story.BindExternalFunction<float>( "setMoney", ((float v) => { setMoney( v ); }) );
		story.BindExternalFunction<float>( "addMoney", ((float v) => { playerState.Money += v; }) );

		story.BindExternalFunction<float>( "advanceToTimeFloat", ((float v) => { playerState.AdvanceToTime( v ); }) );
		story.BindExternalFunction<int,int>( "advanceToTime", ((int h, int m) => { playerState.AdvanceToTime( h, m ); }) );
		story.BindExternalFunction<int,int,int>( "setDate", ((int d, int m, int dow) => { playerState.SetDate( d, m, dow ); }) );

        // Ink functions return one value, so each part of the date gets its own getter.
        story.BindExternalFunction( "getDateDay", (() => { int d, m, dow; playerState.GetDate( out d, out m, out dow ); return d; }) );
        story.BindExternalFunction( "getDateMonth", (() => { int d, m, dow; playerState.GetDate( out d, out m, out dow ); return m; }) );
        story.BindExternalFunction( "getDateDayOfWeek", (() => { int d, m, dow; playerState.GetDate( out d, out m, out dow ); return dow; }) );

		story.BindExternalFunction( "getTime", (() => { return playerState.GetTimeFloat(); }) );

		story.BindExternalFunction( "getTimeString", (() => { return playerState.GetTimeString(true); }) );
		story.BindExternalFunction( "getDateString", (() => { return playerState.GetDateString(); }) );

        story.BindExternalFunction( "getMoney", (() => { return playerState.Money; }) );
        story.BindExternalFunction<float, bool>( "getMoneyString", ((float f, bool currencySymbol) => { return playerState.GetMoneyString( f, currencySymbol ); }) );

        story.BindExternalFunction( "getEnergy", (() => { return playerState.Energy; }) );
        story.BindExternalFunction( "getStress", (() => { return playerState.Stress; }) );

        story.BindExternalFunction( "getEmotionalState", (() => { return playerState.GetEmotionalState(); }) );

		story.BindExternalFunction<string, string>( "addGoal", ((id, val) => { playerState.AddGoal( id, val ); }) );
		story.BindExternalFunction<string>( "removeGoal", ((id) => { playerState.RemoveGoal( id ); }) );

		story.BindExternalFunction<int, int>( "getDaysTo", ((int d, int m) => { return playerState.GetDaysTo( d, m ); }) );
		story.BindExternalFunction<int, int>( "getDaysFrom", ((int d, int m) => { return playerState.GetDaysFrom( d, m ); }) );
		story.BindExternalFunction<int, int>( "getHoursTo", ((int h, int m) => { return playerState.GetHoursTo( h, m ); }) );

		story.BindExternalFunction<string>( "inBackpack", ((id) => { return playerState.backpackList.Contains( id ); }) );
		story.BindExternalFunction<string>( "inInventoryList", ((id) => { return playerState.inventoryList.Exists( x=>x.id == id ); }) );
		story.BindExternalFunction( "getBackpackSize", (() => { return playerState.currentBackpackSize; }) );
		story.BindExternalFunction( "getMaxBackpackSize", (() => { return playerState.maxBackpackSize; }) );
		// Returns the value it assigns, so the script call also evaluates to it.
		story.BindExternalFunction<bool>( "allowCredit", ((b) => { return playerState.allowCredit = b; }) );

		story.BindExternalFunction( "lastTaken", (() => { return playerState.itemLastTaken; }) );
		story.BindExternalFunction( "lastRemoved", (() => { return playerState.itemLastRemoved; }) );
		// A year of 0 hides the year in the date string; see PlayerState.SetYear.
		story.BindExternalFunction<int>( "showYear", ((int year) => { playerState.SetYear( year ); }) );
	}
}
