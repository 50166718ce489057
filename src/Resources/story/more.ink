// Ad story "more" (the stories definition's adStory), played from the title menu's "more stories" button.
// It tells of further stories, opens the advertised link (openad) and returns to the menu with END-GAME,
// or ends at once with END-GAME-FAST and goes on to the credits.

LIST memoriesThailand = m_wentNorth, m_wentSouth, m_sawPalace
VAR chapterNumber = 0

>>> debug reset-progress
HEADER: More stories
New journeys are being written: islands in the south, and a long road through the mountains.
* [Show me where @story]
    >>> openad
    -> back
* [Roll the credits @story]
    >>> END-GAME-FAST "credits" 0
    -> DONE
* [Back to the menu @story] -> back

=== back ===
>>> END-GAME "See you on the road."
-> DONE
