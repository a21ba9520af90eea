/// <summary>
/// Build indexes of the scenes, as the ints that SceneChange.ChangeScene takes.
/// </summary>
public static class SceneEnum{
	public const int MENU = 1;
	public const int GAME = 2;
}
