/*
 * Each frame during an actual game, updates the ticket counter and the notebook's unseen badge.
 * The badge is the parent object of the count text.
 */
using UnityEngine;
using TMPro;

public class UpdateNotebookNotifications : MonoBehaviour
{
    public TextMeshProUGUI tickets;
    public TextMeshProUGUI notificationsCount;
    GameObject notifications;

	private void Start()
	{
        notifications = notificationsCount.transform.parent.gameObject;
	}

	void Update()
    {
        if (Globals.ActualGame)
        {
            // The ticket label is blank when no tickets are required.
            if (Globals.TicketsRequired > 0)
            {
                tickets.text = string.Format(Strings.GetCodeString("M_STATS_TICKETS_SHORT"), Globals.TicketsIssued);
            }
            else
            {
                tickets.text = string.Empty;
            }

            // The badge is shown only while unseen entries exist. SetActive is called only when
            // the state actually changes.
            if (Notebook.unseenCount > 0)
            {
                if (!notifications.activeSelf)
                {
                    notifications.SetActive(true);
                }

                notificationsCount.text = Notebook.unseenCount.ToString();
            }
            else if (notifications.activeSelf)
            {
                notifications.SetActive(false);
            }
        }
    }
}
