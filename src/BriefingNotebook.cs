// The notebook as the precinct briefing opens it (the "shownotebook"/"hidenotebook" line rewards):
// the persistent Notebook on its APB tab, where the day's orders are.
public static class BriefingNotebook
{
	public static void Show()
	{
		Notebook.Show(Notebook.Tabs.APB);
	}

	public static void Hide()
	{
		Notebook.Hide();
	}
}
