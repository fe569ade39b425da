/*
 * A pooled dropping that either lies where it spawned or, after SendFlying, falls under gravity
 * until it reaches its splash height, then flattens and rejoins autosorting. Each spawn resets it,
 * and it fades out and despawns itself.
 */
using PathologicalGames;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer), typeof(Autosort))]
public class PigeonPoop : MonoBehaviour {
    private SpriteRenderer _spriteRenderer;
    private bool _flying;
    private Vector2 _velocity;
    private float _splashLevel;
    private Autosort _autosort;
    
    private void Awake() {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _autosort = GetComponent<Autosort>();
    }

    private void OnSpawned() {
        // Pooled instances are reused, so every field a previous fall changed is reset here.
        _autosort.doNotUpdate = true;
        _spriteRenderer.color = Color.white;
        _spriteRenderer.sortingLayerName = "Sidewalk Decors";
        _flying = false;
        _velocity = Vector2.zero;
        _splashLevel = 0;
        transform.localScale = Vector3.one;
        // Alpha drops by 0.03 a second, starting one second after spawn. From 1 it despawns on the
        // 34th step, about 34 seconds after spawning.
        InvokeRepeating(nameof(Fade), 1, 1);
    }

    private void Update() {
        if (_flying) {
            _velocity += Vector2.down * Time.deltaTime * 120;
            transform.position += new Vector3(_velocity.x, _velocity.y) * Time.deltaTime;
            if (transform.position.y <= _splashLevel) {
                _flying = false;
                // Width is doubled and height restored, so the vertical streak set by SendFlying
                // becomes a flat splat.
                transform.localScale = new Vector3(2, 1, 1);
                _spriteRenderer.sortingLayerName = "Actors";
                _autosort.doNotUpdate = false;
            }
        }
    }

    private void Fade() {
        var color = _spriteRenderer.color;
        color.a -= 0.03f;
        if (color.a > 0) {
            _spriteRenderer.color = color;
        }
        else {
            CancelInvoke();
            PoolManager.Pools["Animals"].Despawn(transform);
        }
    }

    public void SendFlying(Vector2 velocity, float splashLevel) {
        transform.localScale = new Vector3(1, 2, 1);
        _velocity = velocity;
        _splashLevel = splashLevel;
        _flying = true;
    }
}
