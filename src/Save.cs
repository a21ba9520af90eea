/*
 * Holds the level records plus the unlock and medal totals, and stores them in player preferences
 * as five int arrays. SaveAll splits the records into four parallel arrays and puts the two totals
 * in a fifth, and LoadAll rebuilds the list by position.
 */
using System.Collections.Generic;

public class Save{
	public List<OneSave> levels;
	public int lastUnlockedLevel;
	public int acquiredMedals;
	public Save(){
		levels = new List<OneSave> ();
		// A new save starts with level 1 unlocked.
		lastUnlockedLevel = 1;
		acquiredMedals = 0;
	}
	public void SaveAll(){
		List<int> ids = new List<int> ();
		List<int> score = new List<int> ();
		List<int> time = new List<int> ();
		List<int> medal = new List<int> ();
		List<int> other = new List<int>();
		for (int i = 0; i < levels.Count; i++) {
			ids.Add (levels [i].levelID);
			score.Add (levels [i].score);
			time.Add (levels [i].levelTime);
			medal.Add (levels [i].medal);
		}
		other.Add (lastUnlockedLevel);
		other.Add (acquiredMedals);
		PlayerPrefsX.SetIntArray ("Save_ids", ids.ToArray ());
		PlayerPrefsX.SetIntArray ("Save_sco", score.ToArray ());
		PlayerPrefsX.SetIntArray ("Save_tim", time.ToArray ());
		PlayerPrefsX.SetIntArray ("Save_med", medal.ToArray ());
		PlayerPrefsX.SetIntArray ("Save_oth", other.ToArray ());
	}
	public void LoadAll(){
		int[] ids = PlayerPrefsX.GetIntArray ("Save_ids");
		int[] score = PlayerPrefsX.GetIntArray ("Save_sco");
		int[] time = PlayerPrefsX.GetIntArray ("Save_tim");
		int[] medal = PlayerPrefsX.GetIntArray ("Save_med");
		int[] other = PlayerPrefsX.GetIntArray ("Save_oth");
		levels.Clear ();
		// Records are rebuilt by position, so the score, time and medal arrays must each be at
		// least as long as ids.
		for (int i = 0; i < ids.Length; i++) {
			levels.Add (new OneSave (ids[i], score[i], time[i], medal[i]));
		}
		// When no totals are stored, both keep their current values.
		if (other.Length > 0) {
			lastUnlockedLevel = other [0];
			acquiredMedals = other [1];
		}
	}
}
