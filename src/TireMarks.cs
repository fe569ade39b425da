/*
 * Fades a pooled tire mark in on spawn and out before despawn, then returns it to the TireMarks
 * pool; each call stops the running fade first.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using PathologicalGames;

public class TireMarks : MonoBehaviour {
	SpriteRenderer spr;

	Color zeroAlphaColor;
	Color fullAlphaColor;
	
	float timer;
	const float blendInSpeed = 1;
	const float blendOutSpeed = 2;

	// Use this for initialization
	void Awake () {
		spr = GetComponent<SpriteRenderer>();
				
		zeroAlphaColor = new Color(
			spr.color.r,
			spr.color.g,
			spr.color.b,
			0
		);
		
		// The authored colour is the full target; the mark starts transparent.
		fullAlphaColor = spr.color;
		
		spr.color = zeroAlphaColor;
	}
	
	public void BeforeDespawn() {		
		StopAllCoroutines();
		StartCoroutine( Despawn() );
	}
	
	public void OnSpawned() {		
		StopAllCoroutines();
		StartCoroutine( Spawn() );
	}
	
	IEnumerator Despawn() {	
		timer = 0;
		
		while( spr.color.a > 0.01f ) {			
			yield return null;
			// Speed 2 fades out in about half a second, twice the fade-in rate; Lerp starts from
			// full, so a mark still fading in jumps to opaque first.
			timer += Time.deltaTime * blendOutSpeed;
			spr.color = Color.Lerp( fullAlphaColor, zeroAlphaColor, timer );
		}
		
		PoolManager.Pools["TireMarks"].Despawn(transform);
	}
	
	IEnumerator Spawn() {
		timer = 0;
		
		while( spr.color.a < 0.99f ) {			
			yield return null;
			timer += Time.deltaTime * blendInSpeed;
			spr.color = Color.Lerp( zeroAlphaColor, fullAlphaColor, timer );
		}
		
		spr.color = fullAlphaColor;
	}
}
