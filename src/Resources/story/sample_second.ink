// Sample story "sample_second": the short second story that the sample story unlocks and loads (story load=).
// It carries chapterNumber over from the first story (saveVariable), sets a memory the achievements read,
// switches the story layout and ends the whole game with END-GAME.

LIST memoriesThailand = m_wentNorth, m_wentSouth, m_sawPalace
VAR chapterNumber = 0

EXTERNAL setProgress(value)
EXTERNAL setSpecialTag(tag)
EXTERNAL addDays(days)
EXTERNAL getDateString()

>>> ui title-page
~ chapterNumber = chapterNumber + 1
~ addDays(2)
>>> ui instant-palette=dusk
>>> playerlocation 18.7883,98.9853 "Chiang Mai"
>>> centermap 20 18.7883,98.9853
>>> audio music=north
HEADER: Chiang Mai, {getDateString()}
The night train left you in the cool hills of the north. ^"Rested"
~ memoriesThailand += m_wentNorth
This is chapter {chapterNumber} of your journey.
* [Climb to the mountain temple @story:hours=3:fatigue=20] -> temple
* [Stay in the old town @story:price=40:minutes=45] -> town

=== temple ===
Three hundred steps, and then the whole valley below you, gold in the evening sun.
-> ending

=== town ===
You spend the evening at a night market, eating grilled corn under paper lanterns.
-> ending

=== ending ===
>>> ui story-layout=travel
>>> ui unlock-stamp=chiangmai
~ setProgress(100.0)
~ setSpecialTag("north-completed")
>>> audio stinger=end
>>> END-GAME "Your journey ends in the mountains of the north."
-> DONE
