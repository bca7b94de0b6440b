// Stand-in for the player's frame pacing native source: nothing of it in it.
