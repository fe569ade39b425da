/*
 * Shows short messages as text bubbles launched from above the player's avatar. Any code can call
 * the static QueueEmit to add a message. Update removes one message at a time when the player can
 * talk, or while a flush is set, with a random gap between messages. Start builds a fixed pool of
 * maxTexts carrier and content pairs. Emit reuses an inactive pair and pushes it with a force
 * taken in turn from emitVectors. The queue, pool, timers and flush flag are static, so every
 * instance shares them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Canvas))]
public class TextEmitter : MonoBehaviour
{
    public static TextEmitter Instance
    {
        get { return _instance; }
        // A second assignment only logs an error and still overwrites the instance, so the last
        // Awake wins.
        private set
        {
            if(_instance != null)
            {
                Debug.LogError("[TextEmitter] Singleton already set");
            }
            _instance = value;
        }
    }

    private static TextEmitter _instance;
    private class Pair
    {
        public Rigidbody2D body;
        public TextMeshProUGUI text;
        public Image background;
    }

    /// <summary>
    /// Cleared in Start, so a new scene instance rebuilds the pool instead of keeping pairs from a
    /// destroyed canvas.
    /// </summary>
    private static List<Pair> texts = new List<Pair>();

    private struct EmitToken
    {
        public string message;
        public Color bgcolor;
    }

    private static Queue<EmitToken> queue = new Queue<EmitToken>();

    /// <summary>
    /// Launch directions used in order and scaled by 50 in Emit. For example, (-10, 45) becomes a
    /// force of (-500, 2250).
    /// </summary>
    private static Vector2[] emitVectors = new Vector2[] {
        new Vector2(-10, 45),
        new Vector2(10, 40),
        new Vector2(0, 50),
        new Vector2(-5, 43),
        new Vector2(5, 47),
        new Vector2(1, 40),
        new Vector2(-7, 48),
        new Vector2(7, 42),
        new Vector2(-1, 46)
    };

    private static int selector = 0;
    private static float lastEmitTime = 0;
    /// <summary>
    /// Stays 0 until the first message is queued. Each emit then sets it to a random 0.32–0.48 s
    /// gap.
    /// </summary>
    private static float cooldown = 0;

    public int maxTexts = 5;
    public GameObject carrier;
    public GameObject content;

    private static Actor playerActor;
    
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        texts.Clear();
        for (int i = 0; i < maxTexts; ++i)
        {
            Pair pair = new Pair();

            // Activated briefly because GetComponentInChildren skips inactive objects by default.
            GameObject contentInstance = Instantiate(content);
            contentInstance.SetActive(true);
            TextMeshProUGUI text = contentInstance.GetComponentInChildren<TextMeshProUGUI>();
            contentInstance.SetActive(false);
            contentInstance.transform.SetParent(transform);
            contentInstance.transform.localScale = Vector3.one;

            GameObject carrierInstance = Instantiate(carrier);
            carrierInstance.SetActive(false);
            carrierInstance.transform.SetParent(transform);
            carrierInstance.transform.localScale = Vector3.one;

            pair.body = carrierInstance.GetComponent<Rigidbody2D>();

            FlyingText flyingText = carrierInstance.GetComponent<FlyingText>();
            flyingText.text = text;
            flyingText.panel = contentInstance.GetComponent<UnityEngine.UI.Image>();

            pair.background = flyingText.panel;

            flyingText.canvas = GetComponent<Canvas>();

            pair.text = text;
            texts.Add(pair);
        }

        // Cached for the bubble anchor height used by the static Emit.
        playerActor = Game.Instance.PC.avatar.GetComponent<Actor>();
    }
    
    public static void QueueEmit(string message) {
        // Cyan works as a marker meaning "leave the prefab's background colour unchanged". See
        // Emit.
        QueueEmit(message, Color.cyan);
    }

    public static void QueueEmit(string message, Color bgcolor, 
        bool suppressDuplicates = false) {

        // Compares only against messages still waiting, not against bubbles already on screen.
        if (suppressDuplicates) {
            foreach (var queued in queue) {
                if (queued.message == message) {
                    return;
                }
            }
        }

        EmitToken token;
        token.message = message;
        token.bgcolor = bgcolor;
        queue.Enqueue(token);
        
        if (cooldown == 0) {
            cooldown = 0.08f;
        }
    }

    private static bool flush = false;

    private bool CanEmit()
    {
        // && binds tighter than ||, so a flush allows emitting even when the player checks fail.
        return Globals.ActualGame && Game.Instance.PC != null
            && Game.Instance.PC.AvatarTransform != null &&
            Game.Instance.PC.CanTalk || flush;
    }

    public static void FlushQueue()
    {
        flush = true;
    }

	private static void Emit(string message, Color bgcolor)
	{
        Vector3 offset = new Vector3 (0, playerActor.GetBubbleAnchor().y, 0);

		Pair availablePair = null;
		// Picks the last inactive pair. If all maxTexts bubbles are in flight, nothing is shown,
		// and the message is lost because Update has already dequeued it.
		foreach (Pair pair in texts)
		{
            if (!pair.body.gameObject.activeInHierarchy)
            {
                availablePair = pair;
            }
		}

		if (availablePair != null)
		{
            availablePair.body.transform.position = Game.Instance.PC.AvatarTransform.position + offset;

            if (bgcolor != Color.cyan) {
                availablePair.background.color = bgcolor;
            }
            availablePair.text.text = message;
            availablePair.body.gameObject.SetActive(true);

            Vector2 emitVector = emitVectors[selector] * 50;
            // Cycles the selector through 0–8 and back to 0.
            selector = ++selector % emitVectors.Length;

            availablePair.body.AddForce(emitVector);
		}
	}

    void Update()
    {
        // At most one message per frame, and only after the current gap has passed since the last
        // emit.
        if (CanEmit() && queue.Count > 0 && Time.time > lastEmitTime + cooldown) {
            EmitToken token = queue.Dequeue();
            Emit(token.message, token.bgcolor);
            lastEmitTime = Time.time;
            cooldown = Random.Range(0.32f, 0.48f);
        }

        // The flush stays on until the queue is empty, then switches itself off.
        if (queue.Count == 0) {
            flush = false;
        }
    }
}
