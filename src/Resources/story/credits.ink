// Credits story "credits" (the stories definition's creditsStory), played from the title menu's Credits.
// It shows a few credit lines with a new page, a timed wait, a link, and returns to the menu with END-GAME.

LIST memoriesThailand = m_wentNorth, m_wentSouth, m_sawPalace
VAR chapterNumber = 0

>>> audio music=credits
>>> story clear
HEADER: Credits
Writing, maps and routes: the sample story team.
SMALL: Photographs: placeholders. Map data: the globe's own tiles.
>>> wait 1
>>> story new-page
STYLE quote: "The world is a book, and those who do not travel read only one page."
>>> openlink https:\/\/example.org/sample-stories
Thank you for playing.
>>> END-GAME "Thank you for playing."
-> DONE
