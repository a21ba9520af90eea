/// <summary>
/// This is structure to save Puzzle progress.
/// </summary>
public class OneSave{
	public int levelID;
	public int score;
	public int levelTime;
	public int medal;
	/// <summary>
	/// All four fields start at zero.
	/// </summary>
	public OneSave(){
		levelID = 0;
		score = 0;
		levelTime = 0;
		medal = 0;
	}
	/// <summary>
	/// Copies the four values from the arguments, and Save.LoadAll and X.Start pass all four.
	/// </summary>
	public OneSave(int levelID = 0, int score = 0, int levelTime = 0, int medal = 0){
		this.levelID = levelID;
		this.score = score;
		this.levelTime = levelTime;
		this.medal = medal;

	}
	/// <summary>
	/// Copies the four values into a new, independent record.
	/// </summary>
	public OneSave(OneSave save){
		levelID = save.levelID;
		score = save.score;
		levelTime = save.levelTime;
		medal = save.medal;
	}
}
