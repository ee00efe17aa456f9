/*
 * Watches a health value in each listed emulator's memory and reacts when it changes. On zero,
 * every other emulator loads its deathState; on any other value, the cycler moves to the next
 * emulator. Watches are set up each time an emulator starts running, and the reactions are queued
 * to run in Update.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityHawk;

public class DoubleFPSController : MonoBehaviour
{
	[Serializable]
	public class HealthAddress
	{
		public Emulator emulator;
		public string hexAddress;
		public Savestate deathState;
		public int size;
	}

	public List<HealthAddress> healthAddresses;
	public CycleEmulators cycleEmulators;
	public bool cycleOnHurt = true;

	private Action _toInvoke;

	private void Start()
	{
		foreach (var healthAddress in healthAddresses)
		{
			// HexNumber accepts bare digits such as 1A2B; a 0x prefix fails to parse, and that
			// entry is skipped.
			if (!long.TryParse(healthAddress.hexAddress, NumberStyles.HexNumber, null, out var address))
			{
				Debug.LogWarning($"Invalid hex address: {healthAddress.hexAddress}");
				continue;
			}
			healthAddress.emulator.OnRunning += () =>
			{
				healthAddress.emulator.WatchUnsigned(address, healthAddress.size, true, null, value =>
				{
					Debug.Log($"HealthAddress: 0x{address:X} changed to 0x{value:X}", this);
					// Check if health reaches zero - player died
					if (value == 0)
					{
						Debug.Log($"Dead - kill all", this);
						// Respawn at death state for all other healthAddresses
						_toInvoke += () =>
						{
							foreach (var otherHealth in healthAddresses)
							{
								if (otherHealth != healthAddress)
									otherHealth.emulator.LoadState(otherHealth.deathState);
							}
						};
					}
					else if (cycleOnHurt)
					{
						// Cycle on any other health change
						_toInvoke += () => cycleEmulators.Next();
					}
				});
			};
		}
	}
	void Update()
	{
		// Several changes in one frame each queue their own action, so two hurts in one frame call
		// Next twice.
		_toInvoke?.Invoke();
		_toInvoke = null;
	}
}
