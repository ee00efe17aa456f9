/*
 * Shows one emulator from the list at a time and switches to the next on a key press after a short
 * delay. Inactive emulators have their CaptureTexture disabled and are paused or muted. Start
 * needs at least one entry.
 */
using System.Collections.Generic;
using Plundertools;
using UnityEngine;
using UnityHawk;

public class CycleEmulators : MonoBehaviour
{
	public List<Emulator> emulators;
	public bool pauseInactive = true;
	public bool muteInactive = true;
	public KeyCode nextKey = KeyCode.Z;
	public float delay = 0.2f;

	int _currentIndex;
	public bool whileHeld;
	bool _isWaiting;

	void Start()
	{
		foreach (var emulator in emulators)
		{
			Deactivate(emulator);
		}
		Activate(emulators[_currentIndex]);
	}

	void Update()
	{
		if (!_isWaiting)
		{
			if (Input.GetKeyDown(nextKey) || (whileHeld && Input.GetKey(nextKey)))
			{
				_isWaiting = true;
				// _isWaiting stays set until this callback runs, so holding the key with whileHeld
				// cycles roughly once per delay.
				Utility.SetTimeout(this, () =>
				{
					Next();
					_isWaiting = false;
				}, delay);
			}
		}
	}

	public void Next()
	{
		Deactivate(emulators[_currentIndex]);
		// The index wraps around, so with three emulators index 2 moves back to 0.
		_currentIndex = (_currentIndex + 1) % emulators.Count;
		Activate(emulators[_currentIndex]);
	}

	private void Activate(Emulator emulator)
	{
		emulator.GetComponent<CaptureTexture>().enabled = true;
		if (emulator.IsPaused)
			emulator.Unpause();
		if (emulator.IsMuted)
			emulator.Unmute();
	}

	private void Deactivate(Emulator emulator)
	{
		emulator.GetComponent<CaptureTexture>().enabled = false;
		// Pausing takes precedence over muting; with both flags off, only the capture is turned
		// off.
		if (emulator.IsRunning)
		{
			if (pauseInactive)
				emulator.Pause();
			else if (muteInactive)
				emulator.Mute();
		}
	}
}
