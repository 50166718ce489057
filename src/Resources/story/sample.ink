// Sample story "sample" (the initial story of the sample pack): a morning in Bangkok and a bus trip north.
// It exercises the title page, every text markup, choice costs (shown, hidden, deferred to state events),
// the chevron wait, map and camera commands, labels and label choices on the map, packing and inventory,
// palettes, layout, snapshot and animation commands, audio, a panel, a special button, special tags,
// a trip with its travel texts, map choices and completion knots, unlockstory and END-STORY.
// Its debug knot (the debug menu, with debug on) jumps to its parts.
// When it is played again after END-STORY it sends the player on to the second story (story load=).

LIST memoriesThailand = m_wentNorth, m_wentSouth, m_sawPalace
VAR chapterNumber = 0
VAR notebookPage = ""
VAR lastPlace = ""
VAR travelling = false
VAR route_data = ""

EXTERNAL isStoryCompleted(id)
EXTERNAL isStoryUnlocked(id)
EXTERNAL unlockstory(id)
EXTERNAL setSpecialTag(tag)
EXTERNAL saveVariable(name)
EXTERNAL setProgress(value)
EXTERNAL addProgress(value, max)
EXTERNAL cmd(command)
EXTERNAL SetTravelTextUpdateInterval(seconds)
EXTERNAL TRAVELTEXT_MARK(mark)
EXTERNAL TRAVELTEXT_SINCE(mark)
EXTERNAL pathTextsLeft()
EXTERNAL setMoney(value)
EXTERNAL getMoney()
EXTERNAL getMoneyString(value, currencySymbol)
EXTERNAL addStress(value)
EXTERNAL getTimeString()
EXTERNAL setTime(hours, minutes)
EXTERNAL inBackpack(id)
EXTERNAL lastTaken()
EXTERNAL lastRemoved()

{ isStoryCompleted("sample"): -> home_again }
-> start

=== start ===
>>> ui title-page
~ setTime(7, 30)
~ setMoney(500.0)
~ addStress(20.0)
~ setProgress(5.0)
~ chapterNumber = 1
>>> playerlocation 13.7563,100.5018 Bangkok
>>> centermap preset bangkok
>>> audio music=sample_theme
>>> audio switch=city
HEADER: Bangkok, early morning
The city is already awake when you step out of the guesthouse. ^"Curious"
A sign above a travel agency reads "tickets$AT$bangkok".$VBREAK$ Somewhere a radio plays.
SMALL: It is the first day of your trip.
-> hub

=== hub ===
INFO: {getMoneyString(getMoney(), true)} in your pocket at {getTimeString()}
+ [Buy a bus ticket north @story:price=120:hours=1] -> pack
* [Wander through the market @story:hours=1:stress=-10:fatigue=5] -> market
* [Ask the guesthouse owner for advice @story:minutes=15:energy=5] -> advice

=== market ===
>>> ui story-layout=travel
>>> ui snapshot=travel
>>> ui rtanim=show
>>> ui instant-palette=day
>>> audio ambience=market,crowd:0.5
>>> easy-anim market_sign
HEADER: The market
STYLE quote: "Sawasdee kha! Mango, very sweet!"
The stalls smell of lime and smoke.$LINEBREAK$A monk walks past with his bowl.
$EMPTY$
MARGIN: Hungry
>>> set heard_tip
* [Buy mango sticky rice @story:price=60!lunch:minutes=20:hiddenenergy=10] -> eat
* [Just look around @story:hiddenhours=1:hiddenstress=25!browse:hiddenminutes=10] -> look

= eat
You point at the mangoes and the vendor starts cutting.
>>> wait for click
She hands you a warm parcel of rice and mango. #audio stinger=tasty
>>> !lunch
~ addStress(-5.0)
-> notes

= look
>>> story allow-save=0
You drift between the stalls without buying anything. ^"Restless"
-> notes

= notes
>>> story allow-save=1
>>> open notes
You jot a few lines in your notebook.
>>> wait for click
>>> !browse
~ cmd("audio ui=page")
>>> wait 0.5 \->hub
-> DONE

=== advice ===
>>> visual tiles=1
>>> centermap 40 13.7563,100.5018 14.3532,100.5689
>>> cammodifier dist*=1.1 rotx+=5 time=1
>>> mapconstraint 15
>>> pathparams color:e0a040 width:0.002 duration:1 arc:0.05 style:dotted
>>> showpath route 13.7563,100.5018 14.2317,100.5792 14.3532,100.5689
>>> pathdescparams style:mappin offsety:12 showintravel:1
>>> showpathdesc route 1.0 "Ayutthaya" @ayutthaya
>>> addlabel @ayutthaya "The old capital"
>>> showlabel @wat
>>> showroute river_route as river
>>> special-button map-zoom-out wide_view
The owner spreads a map on the counter and traces the road north with her finger.
-> options

= options
+ [Ask about Ayutthaya @ayutthaya] -> about_ayutthaya
+ [See the whole country @zoomout] -> wide_view
+ {wide_view} [Back to the city @zoomin] -> zoom_in
+ [Thank her @story] -> leave_advice

=== about_ayutthaya ===
"It was the capital for four hundred years," she says. "Go early, before the heat."
>>> remember "Ayutthaya"
-> advice.options

=== wide_view ===
>>> centermapslow 60 2 15.8700,100.9925
From high above, the whole country spreads out beneath the clouds.
-> advice.options

=== zoom_in ===
>>> centermap 40 13.7563,100.5018 14.3532,100.5689
The map shrinks back to the road north.
-> advice.options

=== leave_advice ===
>>> hidelabels
>>> hideroute river
>>> hide route
>>> mapconstraint -1
>>> cammodifier dist*=1 rotx+=0 time=1
>>> centermap preset bangkok
You fold the map and thank her.
>>> divert hub
-> DONE

=== heard_tip ===
-> DONE

// Text of the map label @wat (a MapPathLabel of the story scene whose text is "->wat_label").
=== wat_label ===
Wat Phra Si Sanphet
-> DONE

=== pack ===
>>> packing take-divert= remove-divert= start-divert=
>>> ui palette-schedule=6:day,18:dusk,20:night
>>> ui allowexacttime=1
>>> ui exacttime=1
>>> ui "time-schedule=5:Dawn,9:Morning,12:Noon,17:Afternoon,19:Evening,22:Night"
>>> packing bag=backpack
>>> inventory list clear
>>> inventory backpack clear
>>> inventory category clothes "Clothes"
>>> inventory item shirt "Linen shirt" 2
>>> inventory item raincoat "Raincoat" 3
>>> inventory category gear "Gear"
>>> inventory item passport "Passport" 1 required
>>> inventory item camera "Camera" 2
>>> inventory item guidebook "Guidebook" 4 extra
>>> inventory take shirt
>>> packing bag-available=suitcase
>>> packing bag-divert=suitcase,pack_suitcase
>>> packing "bag-header=MY BACKPACK" "single-header=I COULD TAKE..."
>>> packing take-divert=pack_took remove-divert=pack_removed start-divert=pack_open
>>> packing full=1 button=1
>>> packing show
HEADER: Packing
The bus leaves in an hour. What goes into the bag?
-> pack_choices

=== pack_choices ===
+ {not inBackpack("camera")} [Pack the camera @inventory ^"INV:camera"]
    >>> inventory take camera
    -> pack_took
+ {inBackpack("raincoat")} [Leave the raincoat behind @inventory]
    >>> inventory remove raincoat
    -> pack_removed
+ [Done packing @story] -> depart

=== pack_took ===
SMALL: You pack the {lastTaken()}.
-> pack_choices

=== pack_removed ===
SMALL: You take the {lastRemoved()} out again.
-> pack_choices

=== pack_suitcase ===
>>> packing bag=suitcase
SMALL: You swap the backpack for the big suitcase.
-> pack_choices

=== pack_open ===
>>> packing show
You open your bag once more.
-> pack_choices

=== depart ===
>>> packing full=0
>>> packing hide
>>> packing take-divert= remove-divert= start-divert=
~ memoriesThailand += m_wentNorth
>>> ui tiles=maptiles/sample
>>> loadtiles sample
>>> audio switch=travel
>>> audio pausable=event:/music/sample_theme
>>> audio music=road
>>> playerlocation 13.7563,100.5018 Bangkok
>>> pathparams color:e0a040 width:0.002 duration:2 arc:0 style:solid
>>> showpath route 13.7563,100.5018 14.2317,100.5792 14.3532,100.5689
>>> pathdescparams style:bubble showintravel:1
>>> showpathdesc route 0.55 "Bang Pa-In" @bangpain
>>> pathdescparams style:mappin_endroute
>>> showpathdesc route 1.0 "Ayutthaya"
~ SetTravelTextUpdateInterval(3.0)
~ TRAVEL_DEFINE_ROUTE(1, 30, "", "cam:bangkok:ayutthaya")
~ TRAVEL_ROUTE("route", "trip_text", "trip_choices", "arrive", 1, 3, 0, 1)
The bus rattles out of the city and heads north.
-> DONE

=== trip_text ===
{ stopping:
- ~ TRAVELTEXT_MARK("fields")
  Rice fields slide past the window.
- {TRAVELTEXT_SINCE("fields") > 0: The fields give way to villages.} A water buffalo stares at the bus.
- The river appears beside the road{pathTextsLeft() > 0:, and the bus speeds up}.
}
-> DONE

=== trip_choices ===
* {not stop_palace} [Stop at the Bang Pa-In palace @bangpain:hours=2:stress=-5] -> stop_palace
+ [Doze off @story:hiddenminutes=20:hiddenfatigue=-10] -> doze

=== stop_palace ===
>>> changemove block:true
>>> centermap 8 14.2317,100.5792
~ memoriesThailand += m_sawPalace
HEADER: Bang Pa-In
The old summer palace glitters beside the river. ^"Delighted"
+ [Back to the bus @story:minutes=10]
    >>> changemove block:false
    -> DONE

=== doze ===
You doze off against the window. ^"Sleepy"
>>> wait for traveltext
You wake up as the bus brakes for a village market.
-> DONE

=== arrive ===
>>> hidepath route
>>> hidelabels
>>> playerlocation 14.3532,100.5689 Ayutthaya
>>> playerlocationslow 14.3560,100.5600 5
>>> centermapslow preset ayutthaya 2
>>> cammodifier dist*=0.9 time=2
>>> changezoom to:0.5 time:0
>>> fade in
>>> ui preload=backgrounds
>>> story bkg-show=backgrounds/ayutthaya
>>> fade out
>>> audio music=stop
>>> audio ambience=ruins
>>> ui palette=dusk
HEADER: Ayutthaya
The bus drops you at the edge of the old city.
{heard_tip: The market vendor was right: the mangoes here are just as sweet.}
{notebookPage != "": You reread your notes about the {notebookPage}.}
{lastPlace != "": {lastPlace}, at last.}
Brick towers lean in the afternoon light. ^"Amazed"
>>> wait for click
>>> story bkg-hide
>>> ui unlock-stamp=ayutthaya
~ unlockstory("sample_second")
~ setSpecialTag("sample-completed")
~ saveVariable("chapterNumber")
>>> SAVE-AND-COPY "sample-finished"
>>> audio stinger=end
>>> END-STORY "You reached the old capital."
-> DONE

=== home_again ===
>>> playerlocation 13.7563,100.5018 Bangkok
>>> centermap preset bangkok
HEADER: Back in Bangkok
A letter waits for you at the guesthouse.
{isStoryUnlocked("sample_second"): It is postmarked Chiang Mai.}
+ [Open the letter @story]
    >>> story load=sample_second
    -> DONE

// The debug menu runs this knot; its @debug choices jump to the story's parts.
=== debug ===
+ [@debug The market] -> market
+ [@debug The map advice] -> advice
+ [@debug The packing] -> pack
+ [@debug The trip] -> depart
+ [@debug The arrival] -> arrive

=== function remember(place) ===
~ lastPlace = place

=== function ON_START_MOVEMENT() ===
~ travelling = true

=== function ON_COMPLETE_MOVEMENT(byChoice) ===
~ travelling = false
~ addProgress(40.0, 90.0)

// The route functions: a definition sets the route's duration and camera presets, a route starts the trip
// on the drawn path. The tile setup tool reads their calls (name directly followed by the bracket); the space
// before the bracket in these two definitions keeps it from reading them as calls.
=== function TRAVEL_DEFINE_ROUTE (hours, minutes, name, cameras) ===
~ route_data = "duration:{hours},{minutes} {cameras}"

=== function TRAVEL_ROUTE (path, ontext, onchoices, oncomplete, speed, texts, from_t, to_t) ===
>>> moveplayeronpath path:{path} {route_data} speed:{speed} numoftexts:{texts} ontraveltext:{ontext} onchoices:{onchoices} oncomplete:{oncomplete}{from_t != 0: from:{from_t}}{to_t != 1: to:{to_t}}
