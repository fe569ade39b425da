using TMPro;
using UnityEngine;
using PathologicalGames;

// Stat-change bubble of the debrief ("Debrief" pool): a coloured value that rises, fades out and
// goes back to the pool.
public class BubbleFX : MonoBehaviour
{
	private const float LIFE_TIME = 1.5f;
	private const float RISE_SPEED = 20f;

	public TextMeshProUGUI text;

	private Color color;
	private float age;

	public void Init(Color color, string value)
	{
		this.color = color;
		age = 0f;
		if (text != null)
		{
			text.text = value;
			text.color = color;
		}
		gameObject.SetActive(true);
	}

	private void Update()
	{
		age += Time.unscaledDeltaTime;
		transform.localPosition += Vector3.up * RISE_SPEED * Time.unscaledDeltaTime;
		if (text != null)
		{
			text.color = new Color(color.r, color.g, color.b, color.a * Mathf.Clamp01(1f - age / LIFE_TIME));
		}
		if (age < LIFE_TIME)
		{
			return;
		}
		if (PoolManager.Pools["Debrief"].IsSpawned(transform))
		{
			PoolManager.Pools["Debrief"].Despawn(transform);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
