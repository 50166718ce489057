// A tiny story for the rule tests: it calls the traveller's functions that Player binds.
EXTERNAL addMoney(v)
EXTERNAL setTime(h, m)
EXTERNAL addTime(h, m)
EXTERNAL addStress(v)
EXTERNAL getMoney()
EXTERNAL getMoneyString(v, symbol)
EXTERNAL getTimeString()
EXTERNAL getDateString()
EXTERNAL getEmotionalState()
EXTERNAL inInventoryList(id)
VAR tips = 0
VAR city = "Bangkok"

~ addMoney(12)
~ setTime(23, 30)
~ addTime(1, 15)
~ addStress(80)
At {getTimeString()} on {getDateString()} I have {getMoneyString(getMoney(), true)} and feel {getEmotionalState()}.
Torch packed: {inInventoryList("torch")}, kite packed: {inInventoryList("kite")}.
-> END

=== function tip(n)
~ tips += n
