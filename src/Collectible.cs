/*
 * Picks up an object when the mouse comes within collectionRadius of the object's screen position,
 * reading the mouse through the containing subscene when there is one. The first touch raises the
 * touch events and the touch sound, then tweens the object to collectionPoint. When the tween
 * completes, count goes up by one and the renderer is hidden.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityAtoms.BaseAtoms;
using torrirex.common;

public class Collectible : MonoBehaviour
{
	public Transform collectionPoint;
	public float collectionRadius = 1f;
	public IntReference count;
	public float collectionDuration = .5f;
	public VoidBaseEventReference onTouchEvent;
	public AudioResource collectionSound;
	public AudioResource touchSound;
	public UnityEvent onTouch;
	public UnityEvent onCollect;

	private torrirex.common.Subscene subscene;
	private bool touched;
	private AudioSource audioSource;

	void OnEnable()
	{
		subscene = torrirex.common.Subscene.FindContaining(gameObject);
		audioSource = GetComponent<AudioSource>();
	}

	void Update()
	{
		Vector2 mousePosition;
		if (subscene == null || subscene.IsTopLevel)
			mousePosition = torrirex.common.Subscene.ScreenMousePosition;
		else
		{
			if (!subscene.TryGetMousePosition(out mousePosition))
				return; // Missed it
		}
		Vector2 thisPosition = subscene.WorldToScreenPoint(transform.position);
		if (touched)
		{
			return;
		}
		if ((mousePosition - thisPosition).magnitude > collectionRadius)
			return;
		onTouchEvent.Event?.Raise();
		onTouch.Invoke();
		if (audioSource != null && touchSound != null)
		{
			audioSource.resource = touchSound;
			audioSource.Play();
		}
		// touched is never cleared here, so a touch is handled at most once, even while the tween
		// is still running.
		touched = true;
		// The target position is read once, when the tween starts.
		transform.DOMove(collectionPoint.position, collectionDuration).SetEase(Ease.InOutCirc).OnComplete(() =>
		{
			onCollect.Invoke();
			if (audioSource != null && collectionSound != null)
			{
				audioSource.resource = collectionSound;
				audioSource.Play();
			}
			count.Value = count.Value + 1;
			GetComponent<Renderer>().enabled = false;
		});
	}
}
