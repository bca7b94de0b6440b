// Stand-in for the player's GameActivity source: the app's GameActivity entry, with nothing of the player in it.
package com.unity3d.player;

import android.app.Activity;

public class UnityPlayerGameActivity extends Activity
{
}
