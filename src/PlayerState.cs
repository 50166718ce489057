/*
 * Holds the player's clock, calendar, stress, energy, money, goals and backpack contents as a
 * struct. Property setters clamp values, play audio cues and push the result to the HUD through
 * Player.Instance. Time changes are passed on to Palettes. StateEvent objects collect deferred
 * changes under an id until ExecuteStateEvent applies them. Init must run before any other use,
 * because the lists and dictionaries are null until it creates them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Collects pending changes for one id; each field is a running sum added by AddStateEvent.
/// </summary>
public class StateEvent {
	public float time = 0f;
	public float stress = 0f;
	public float energy = 0f;
	public float money = 0f;
	public string id = "";
}

/// <summary>
/// Being a struct, every copy has its own scalars but shares the same list and dictionary
/// references.
/// </summary>
public struct PlayerState {

	/// <summary>
	/// Kept as 0–23 hours and 0–59 minutes by the SetTime overloads.
	/// </summary>
	private int time_h;
	private int time_min;

	private int date_y;
	private int date_m;
	private int date_d;
	/// <summary>
	/// Not derived from the date; every date change updates it by modular arithmetic.
	/// </summary>
	private int date_dow;	// [1: Mon, ..., 7: Sun]

	private float stress;
	private float energy;
	private float money;
	private string currency;
	public float storyProgress;
	private Dictionary<string, string> goals;	
	private Dictionary<string, StateEvent> stateEvents;

	public bool	allowCredit;

	public List<InventoryCategory> inventoryCategories;
	public List<InventoryItem> inventoryList ;
	public List<string>	backpackList;
	/// <summary>
	/// Sum of item sizes in backpackList, kept in step by TakeItem and RemoveItem.
	/// </summary>
	public int currentBackpackSize;
	public int maxBackpackSize;

	public string itemLastTaken;
	public string itemLastRemoved;

	private bool showYear;

	/// <summary>
	/// Reads and writes every persistent field under one group. lastTime is not saved.
	/// </summary>
	public void Serialize(Serializer s) {
	    s.BeginGroup( "PlayerState" );
	    s.Serialize( "time_h", ref time_h );
	    s.Serialize( "time_min", ref time_min );
	    s.Serialize( "date_y", ref date_y );
	    s.Serialize( "date_m", ref date_m );
	    s.Serialize( "date_d", ref date_d );
	    s.Serialize( "date_dow", ref date_dow );
	    s.Serialize( "stress", ref stress );
	    s.Serialize( "energy", ref energy );
	    s.Serialize( "money", ref money );
	    s.Serialize( "currency", ref currency );
	    s.Serialize( "storyProgress", ref storyProgress );

	    s.Serialize( "allowCredit", ref allowCredit );

	    s.Serialize( "goals", ref goals );
	    s.Serialize( "stateEvents", ref stateEvents );

	    s.Serialize( "inventoryCategories", ref inventoryCategories );
	    s.Serialize( "inventoryList", ref inventoryList );
	    s.Serialize( "backpackList", ref backpackList );
	    s.Serialize( "currentBackpackSize", ref currentBackpackSize );
	    s.Serialize( "maxBackpackSize", ref maxBackpackSize );
	    s.Serialize( "itemLastTaken", ref itemLastTaken );
	    s.Serialize( "itemLastRemoved", ref itemLastRemoved );

	    s.Serialize( "showYear", ref showYear );
	    s.EndGroup();
	}

	/// <summary>
	/// Clamped to 0–100. The mood is computed before and after the change, so a cue plays only when
	/// the mood actually changes, e.g. energy 50 with stress going from 25 to 40 turns "optimistic"
	/// into "calm".
	/// </summary>
	public float Stress {
		get { return stress; }
		set { 
			var v = Mathf.Clamp( value, 0f, 100f );
			var prevState = GetEmotionalState();
			stress = v;
			var newState = GetEmotionalState();
			// Sounds are suppressed until a story element has been shown.
			if( Main.Instance.gameState.storyLayout.contentManager.lastStoryElement != ContentManager.StoryElementType.None
				&& prevState != newState)
				Main.Instance.AudioPlayer.PlayFModEvent( "event:/UI/emo-change", true );

			Player.Instance.SetResourcesInUI();
		}
	}
	/// <summary>
	/// Same clamp, mood comparison and cue rules as Stress.
	/// </summary>
	public float Energy {
		get { return energy; }
		set { 
			var v = Mathf.Clamp( value, 0f, 100f );
			var prevState = GetEmotionalState();
			energy = v;
			var newState = GetEmotionalState();

			if( Main.Instance.gameState.storyLayout.contentManager.lastStoryElement != ContentManager.StoryElementType.None
				&& prevState != newState)
				Main.Instance.AudioPlayer.PlayFModEvent( "event:/UI/emo-change", true );

			Player.Instance.SetResourcesInUI();
		}
	}
	/// <summary>
	/// Never below 0.
	/// </summary>
	public float Money {
		get { return money; }
		set { 
			var v = Mathf.Clamp( value, 0f, float.MaxValue );
			Debug.LogFormat("Money goes from {0} to {1}", money, v );
			if( Main.Instance.gameState.storyLayout.contentManager.lastStoryElement != ContentManager.StoryElementType.None
				) {
				// Compared before money is assigned; assigning first would make both branches
				// false.
				if( v > money )
					Main.Instance.AudioPlayer.PlayFModEvent( "event:/UI/money-up", true );
				else if( v < money )
					Main.Instance.AudioPlayer.PlayFModEvent( "event:/UI/money-down", true );
			}
			money = v;
				Player.Instance.SetResourcesInUI();
		}
	}
	public string Currency {
		get { return currency; }
		set { currency = value; }
	}

	/// <summary>
	/// Starts on Monday, 1 June at 8:00, with full energy and no stress. SetDate also sets the year
	/// to 2018.
	/// </summary>
	public void Init(){

		SetDate( 1, 6, 1 );
		SetTime( 8f );
		stress = 0f;
		energy = 100f;

		money = 0f;
		currency = "€";

		goals = new Dictionary<string, string>();
		inventoryCategories = new List<InventoryCategory>();
		inventoryList = new List<InventoryItem>();
		backpackList = new List<string>();
		maxBackpackSize = 100;
		currentBackpackSize = 0;
		allowCredit = true;
		stateEvents = new Dictionary<string, StateEvent>();

		storyProgress = 0f;

		showYear = false;
	}

	/// <summary>
	/// Repeated calls add up: two ChangeMoney calls of -5 store -10 under the same id.
	/// </summary>
	public void AddStateEvent( string id, StateEventType eventType, float value ){
		StateEvent stateEvent = null;
		if( !stateEvents.TryGetValue( id, out stateEvent ) ) {
			stateEvent = new StateEvent();
			stateEvent.id = id;
			stateEvents.Add( id, stateEvent );
		}

		switch( eventType ){
			case StateEventType.ChangeEnergy:{ stateEvent.energy += value; break; }
			case StateEventType.ChangeTime:{ stateEvent.time += value; break; }
			case StateEventType.ChangeStress:{ stateEvent.stress += value; break; }
			case StateEventType.ChangeMoney:{ stateEvent.money += value; break; }
		}
	}

	/// <summary>
	/// Money, stress and energy go through the properties, so clamping and cues apply. Only
	/// positive time moves the clock. The entry is removed so it cannot run twice; an unknown id
	/// does nothing.
	/// </summary>
	public void ExecuteStateEvent( string id ){
		StateEvent stateEvent = null;
		if( stateEvents.TryGetValue( id, out stateEvent ) ) {
			if( stateEvent.time > 0f ) AddTime(stateEvent.time);
			if( stateEvent.money != 0f ) Money += stateEvent.money;
			if( stateEvent.stress != 0f ) Stress += stateEvent.stress;
			if( stateEvent.energy != 0f ) Energy += stateEvent.energy;
			stateEvents.Remove( id );
		}

	}

	/// <summary>
	/// Adding an existing id replaces its text.
	/// </summary>
	public void AddGoal( string id, string text ){
		goals[id] = text;
		Player.Instance.SetResourcesInUI();
	}
	public void RemoveGoal( string id ){
		goals.Remove( id );
		Player.Instance.SetResourcesInUI();
	}

	/// <summary>
	/// For example, 8:30 gives 8.5.
	/// </summary>
	public float GetTimeFloat(){
		return (float)this.time_h + (float)this.time_min/60f;
	}

	public int GetTimeInt(){
		return this.time_h*60 + this.time_min;
	}

	public DateTime GetDateTime(){
		return new DateTime( date_y, date_m, date_d, time_h, time_min, 0 );
	}

	/// <summary>
	/// Fractional hours become whole minutes: 8.5 gives 510.
	/// </summary>
	public void SetTime( float t ){
		SetTime( Mathf.RoundToInt(t*60f) );
	}

	/// <summary>
	/// 0 stores 2019 and hides the year; any other value is stored and shown.
	/// </summary>
	public void SetYear( int y ){
		if( y == 0 ){
			this.date_y = 2019;
			showYear = false;
		} else {
			this.date_y = y;
			showYear = true;
		}
		Player.Instance.SetResourcesInUI();
	}

	/// <summary>
	/// Takes minutes since midnight, wrapped to one day: 1500 becomes 60, which is 1:00.
	/// </summary>
	public void SetTime( int t ){
		t = t % 1440;
		var h = t / 60;
		var min = t % 60;
		// Logs, notifies and refreshes only on a real change, unlike SetTime(h, m).
		if( time_h != h || time_min != min ) {
			Debug.LogFormat("Set time: {0}:{1:D2} (was: {2}:{3:D2}) on {4}", 
				h, min, time_h, time_min, GetDateString() );
			time_h = h;
			time_min = min;

			var current = GetTimeInt();
			OnChangeTime( lastTime, current );
			lastTime = current;

			Player.Instance.SetResourcesInUI();
		}
	}

	/// <summary>
	/// Each part wraps on its own with no carry: (8, 75) becomes 8:15, not 9:15.
	/// </summary>
	public void SetTime( int h, int m ){
		var h_ = h % 24;
		var m_ = m % 60;
		if( h_ != time_h || m_ != time_min )
			Debug.LogFormat("Set time: {0}:{1:D2}", h_, m_);
		time_h = h_;
		time_min = m_;

		var current = GetTimeInt();
		OnChangeTime( lastTime, current );
		lastTime = current;

		Player.Instance.SetResourcesInUI();
	}

	/// <summary>
	/// Not serialized; only current reaches Palettes.
	/// </summary>
	private int lastTime;
	void OnChangeTime( int prev, int current ){
		Palettes.Instance.OnTimeChanged( current );
	}

	/// <summary>
	/// 0:05 shows as "12:05 AM" and 13:05 as "1:05 PM", or with "a.m."/"p.m." when requested.
	/// </summary>
	public string GetTimeString( bool pDotMDot = false ){
		var h = time_h % 12;
		if( h == 0 ) h = 12;
		if( pDotMDot )
			return string.Format("{0}:{1:00} {2}", h, time_min, time_h < 12 ? "a.m." : "p.m.");
		return string.Format("{0}:{1:00} {2}", h, time_min, time_h < 12 ? "AM" : "PM");
	}

	/// <summary>
	/// A hair space (U+200A) separates the symbol from an amount rounded to whole units.
	/// </summary>
	public string GetMoneyString( float money, bool currencySymbol = true){
		if( currencySymbol )
			return string.Format("{0}\u200A{1:N0}", currency, money);
		return string.Format("{0:N0}", money);
	}

	/// <summary>
	/// The weekday is taken as given and not checked against the date.
	/// </summary>
	public void SetDate( int d, int m, int dow ){
		date_d = d;
		date_m = m;
		date_dow = dow;
		date_y = 2018;
		Player.Instance.SetResourcesInUI();
	}

	public void GetDate( out int d, out int m, out int dow ){
		d = date_d;
		m = date_m;
		dow = date_dow;
	}

	public void AddTime( float t ){
		AddTime( Mathf.RoundToInt(t*60f) );
	}

	/// <summary>
	/// Goes through DateTime so the clock carries into the next day, month or year, e.g. 23:00 plus
	/// 150 minutes lands at 1:30 the next day.
	/// </summary>
	public void AddTime( int t ){
		var dtime_now = this.GetDateTime();
		DateTime dtime_new = dtime_now + new TimeSpan( t/60, t%60, 0 );
		AdvanceToTime( dtime_new );
	}

	public void AddTime( int h, int m ){
		AddTime( h*60 + m );
		Debug.LogFormat("{0}h {1}min", time_h, time_min );
	}

	public void AddDays(int d){
		var date = new DateTime( date_y, date_m, date_d );
		var newDate = date + new TimeSpan(d, 0, 0, 0);
		Debug.Log("Date from "+date.ToShortDateString() + " by "+d+" to " + newDate.ToShortDateString());
		date_d = newDate.Day;
		date_m = newDate.Month;
		date_y = newDate.Year;
		// The weekday advances by d: Sunday (7) plus 1 gives ((6+1)%7)+1 = 1, Monday.
		date_dow = ((date_dow-1 + d) % 7) + 1;

		Player.Instance.SetResourcesInUI();
	}

	/// <summary>
	/// Days are counted before the date fields are overwritten, so the weekday moves by the
	/// distance from the old date.
	/// </summary>
	public void AdvanceToTime( DateTime dt ){
		var days = GetDaysTo( dt.Day, dt.Month );
		date_y = dt.Year;
		date_m = dt.Month;
		date_d = dt.Day;
		date_dow = ((date_dow-1 + days) % 7) + 1;
		SetTime( dt.Hour, dt.Minute );
	}

	public void AdvanceToTime( float t ){
		AdvanceToTime( Mathf.RoundToInt(t*60f ) );
	}

	/// <summary>
	/// Moves forward to the next time this clock time occurs. A target earlier than now rolls to
	/// the next day; an equal or later target stays on the same day.
	/// </summary>
	public void AdvanceToTime( int t ){
		t = t % 1440;
		if( t < GetTimeInt() ){
			int daysInMonth = DateTime.DaysInMonth( date_y, date_m );
			// Handles the month change, and the year change after December 31.
			if( date_d+1 > daysInMonth ){
				date_d = 1;
				date_m = (date_m % 12) + 1;
				if( date_m == 1 ) date_y++;
			} else {
				date_d++;
			}
			date_dow = (date_dow % 7) + 1;

			SetTime( t );

		} else {
			 SetTime( t ); 
		}
		
	}

	public void AdvanceToTime( int h, int m ){
		AdvanceToTime( h*60+m );
	}

	/// <summary>
	/// A 3x3 grid: energy 30 or less, below 70, or 70 and up, crossed with the same stress bands.
	/// Energy 70 and stress 30 gives "cheerful".
	/// </summary>
	public string GetEmotionalState(){
		string state;
		if( energy <= 30 && stress <= 30) state = "peaceful";
		else if(energy <= 30 && stress < 70) state = "sad";
		else if(energy <= 30 && stress >= 70) state = "hopeless";
		else if(energy < 70 && stress <= 30) state = "optimistic";
		else if(energy < 70 && stress < 70) state = "calm";
		else if(energy < 70 && stress >= 70) state = "worried";
		else if(energy >= 70 && stress <= 30) state = "cheerful";
		else if(energy >= 70 && stress < 70) state = "energetic";
        else state = "annoyed";	
		return state;
	}       

	/// <summary>
	/// Needs a weekday of 1–7 and a month of 1–12 for the array lookups, e.g. "Mon, Jun 1" or "Mon,
	/// Jun 1, 2018".
	/// </summary>
	public string GetDateString(){
		var days = new string[]{ "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
		var months = new string[]{ "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
		return 	string.Format("{0}, {1} {2}{3}", 
			days[date_dow-1],
			months[date_m-1],
			date_d,
			showYear ? ", " + date_y : ""
			);

	}

	/// <summary>
	/// Counts days to the next occurrence of d/m. Today gives 0, and an earlier date moves to next
	/// year: from Jun 1, 2018, May 31 gives 364. d/m must form a valid DateTime, or the constructor
	/// throws.
	/// </summary>
	public int GetDaysTo(int d, int m){
		var date_now = new DateTime(date_y, date_m, date_d);
		var date_to = new DateTime(date_y, m, d);
		if( date_to < date_now ){
			date_to = new DateTime(date_y+1, m, d);
		}
		return (date_to - date_now).Days;
	}

	/// <summary>
	/// The reverse of GetDaysTo: a date later than today is taken from the previous year.
	/// </summary>
	public int GetDaysFrom(int d, int m){
		var date_from = new DateTime(date_y, m, d);
		var date_now = new DateTime(date_y, date_m, date_d);
		if( date_now < date_from ){
			date_from = new DateTime(date_y-1, m, d);
		}
		return (date_now - date_from).Days;
	}

	/// <summary>
	/// Wraps past midnight: from 22:00 to 6:00 gives (360+1440-1320)/60 = 8 hours.
	/// </summary>
	public float GetHoursTo(int h, int m){
		int m_new = h*60 + m;
		int m_now = GetTimeInt();
		if( m_now > m_new ) m_new += 60*24;
		return (float)(m_new - m_now)/60f;
	}

	/// <summary>
	/// Each goal becomes one "► text" line.
	/// </summary>
	public string GetGoalsString(){
		if( goals == null )
			return "";
		var r = "";
		foreach( var kv in goals ) r += ("► " + kv.Value + "\n");
		return r;
	}


	/// <summary>
	/// Returns false at the item count limit, for an unknown id (which is logged), or when the size
	/// would not fit. It returns true when the item is added or already packed.
	/// </summary>
	public bool TakeItem( string id, bool playTakeDivert = false ){
		// Checked before anything else, so a full count rejects even an item already in the
		// backpack.
		if( backpackList.Count >= PackingPanel.Instance.backpackItemCountLimit ){
			// max item count reached
			return false;
		}
		if( inventoryList.Exists( i => i.id == id )){
			if( !backpackList.Contains( id ) ){
				var item = inventoryList.Find( i=>i.id == id );
				// In replace mode the new item replaces the packed ones, except for items with
				// extraDescription.
				if(PackingPanel.Instance.replaceOnly && !item.extraDescription ){
					// Clear backpack for replace mode
					backpackList.Clear();
					currentBackpackSize = 0;
				}

				if( item.size+currentBackpackSize > maxBackpackSize ) 
					return false;

				currentBackpackSize += item.size;
				backpackList.Add( id );
				Player.Instance.playerState.itemLastTaken = id;
				if( playTakeDivert && !item.extraDescription )
					PackingPanel.Instance.PlayTakeDivert();
				PackingPanel.Instance.Refill();
				PackingPanel.Instance.FocusOn( true, id );
			}
			return true;
		} else {
			Debug.LogError( "Trying to add undefined item to backpack: " + id );
		}
		return false;
	}

	/// <summary>
	/// Required items and ids not in the backpack are left unchanged.
	/// </summary>
	public void RemoveItem( string id, bool playRemoveDivert = false ){
		if( backpackList.Contains( id ) ){
			var item = inventoryList.Find( i=>i.id == id );
			if( item.required ) return;

			currentBackpackSize -= item.size;
			backpackList.Remove( id );
			Player.Instance.playerState.itemLastRemoved = id;

			if( playRemoveDivert && !item.extraDescription )
				PackingPanel.Instance.PlayRemoveDivert();

			PackingPanel.Instance.Refill();
			PackingPanel.Instance.FocusOn( false, id );
		}
	}

	/// <summary>
	/// For example, 25 of 100 gives 0.25. Both values are cast to float, so a maximum of 0 gives
	/// infinity or NaN, not an exception.
	/// </summary>
	public float GetBackpackFillFraction(){
		return (float)currentBackpackSize/(float)maxBackpackSize;
	}

	public int GetBackpackFreeSpace(){
		return maxBackpackSize-currentBackpackSize;
	}
}
