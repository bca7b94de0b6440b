// Stand-in for the player's activity source: the app's entry, with nothing of the player in it.
package com.unity3d.player;

import android.app.Activity;

public class UnityPlayerActivity extends Activity
{
}
