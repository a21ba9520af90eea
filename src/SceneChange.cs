/*
 * Plays a particle burst and an overlay fade around a scene load, using one persistent instance.
 * ChangeScene starts a coroutine that raises the emission, widens the emitter and fades the
 * overlay in. After one second it loads the scene, fades the overlay out and resets the emitter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
public class SceneChange : MonoBehaviour{
	public static SceneChange i;
	public ParticleSystem ps;
	public tk2dSprite sprOverlay;

	void Awake(){
		// A later copy that arrives with a newly loaded scene destroys itself, so the first
		// instance is kept.
		if (i) {
			DestroyImmediate (this.gameObject);
			return;
		}
		i = this;
		DontDestroyOnLoad (this.gameObject);
		ps.Stop ();
	}
	/// <summary>
	/// Changes the scene.
	/// </summary>
	/// <param name="index">Index.</param>
	public void ChangeScene(int index){
		StartCoroutine (enChangeScene (index));
	}
	private IEnumerator enChangeScene(int index){
		var emit = ps.emission;
		var shape = ps.shape;
		float radiusTime = 1f;
		// The radius grows by 12 units per second, so it widens by about 12 units over the
		// one-second loop.
		float radiusIncrement = (12f / radiusTime);
		float t = 0f;
		yield return null;
		emit.rateOverTime = new ParticleSystem.MinMaxCurve (3500f, 3500f);
		ps.Play ();
		DOTween.ToAlpha (() => sprOverlay.color, x => sprOverlay.color = x, 1f, 1f);
		while (t < radiusTime) {
			shape.radius += radiusIncrement * Time.deltaTime;
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame ();
		}
		SceneManager.LoadScene (index);
		DOTween.ToAlpha (() => sprOverlay.color, x => sprOverlay.color = x, 0f, 1f).SetDelay (0.5f);
		emit.rateOverTime = new ParticleSystem.MinMaxCurve (0f, 0f);
		shape.radius = 0.01f;
		ps.Stop ();
	}
}
