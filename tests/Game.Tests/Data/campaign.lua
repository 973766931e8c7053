-- A one-encounter campaign: the player starts with wolves and wardens; the encounter's AI
-- plays two Good cards and wardens, and a win rewards two Mossback Giants.
campaign.SetInit(function()
    campaign.Deck = EmptyDeck().Add(20, "bramblecoat_wolf").Add(10, "Lantern Warden").ToDeck()
end)

campaign.SetMainLoop(function(loop)
    return loop.Encounter({
        name = "Lantern Watch",
        init = function(start)
            start.AiDeck = EmptyDeck().Choose(2, function(card) return card.alignment == "good" end).Add(28, "lantern_warden").ToDeck()
            start.AiHealth = 20
        end,
        result = function(r)
            if r.IsWin then
                return r.CardReward(2, "mossback_giant")
            end
            return r.Empty()
        end
    })
end)
