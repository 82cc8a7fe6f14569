// The start: does the engine's part of booting the game (filled in with the boot).
public static class Program
{
	public static void Main(string[] args)
	{
	}
}
