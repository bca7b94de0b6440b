// Stand-in for the player's GameActivity native source: nothing of it in it.
