// Stand-in for the ROCCAT Talk FX keyboard-lighting helper: keeps the last calls instead of driving a device.
public static class TalkFXHelper
{
	public static float XpBarFillAmount;

	public static void DisplayXpBar(float fillAmount)
	{
		XpBarFillAmount = fillAmount;
	}

	public static void StartDeathSequence()
	{
	}
}
