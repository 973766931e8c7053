-- North's moves: play a Bramblecoat Wolf whenever one can be played, then attack.
function north(ai)
    ai.Play("bramblecoat_wolf")
    ai.Attack()
end
