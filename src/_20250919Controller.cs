/*
 * Turns the mouse into input for an emulator and an Obi particle solver. A raycast onto the sphere
 * sets the game's cursor from the hit's texture coordinate and holds stick directions near the
 * sphere's edges. A second test finds the nearest particle along the ray, which can then be
 * dragged or poked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHawk;
using DG.Tweening;
using Obi;

public class _20250919Controller : MonoBehaviour
{
	public Emulator emulator;
	public GameObject sphere;
	public float dragForce = 1000f;
	public float pokeForce = 10000f;
	public float pokeDuration = 0.1f;
	public ObiSolver obiSolver;
	public float raycastRadiusScale = 2f;

	HashSet<string> pressed = new HashSet<string>();
	[SerializeField] public float cursorX;
	[SerializeField] public float cursorY;
	[SerializeField] Vector2 texCoord;
	[SerializeField] int particleIndex;

	private void OnEnable()
	{
		pressed.Clear();
	}

	private void OnDisable()
	{
		// Held directions are released, so the stick is not left pushed while disabled.
		foreach (var button in pressed)
			emulator.inputProvider.AddInputEvent(new InputEvent(button, 0, Controller.Player1));
	}

	void Update()
	{
		// Comparing this frame's set with the last frame's sends one event per change, so a
		// direction that is still held sends nothing.
		var previouslyPressed = new HashSet<string>(pressed);
		pressed.Clear();

		var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		if (Physics.Raycast(ray, out var hit, 100f))
		{
			if (hit.collider.gameObject == sphere)
			{
				texCoord = hit.textureCoord;
				if (texCoord.x > -2f)
				{
					// The texture's v coordinate is flipped so the cursor's y grows downward.
					var screenPos = new Vector2(hit.textureCoord.x, 1f - hit.textureCoord.y);
					SetCursor(screenPos);

					if (texCoord.x < .05f || texCoord.x > .95f
						|| texCoord.y < .05f || texCoord.y > .95f)
					{
						// A 5% band at each edge holds that direction. A corner hit such as (0.02,
						// 0.97) holds both A Left and A Up.
						if (texCoord.x < .05f)
							pressed.Add("A Left");
						else if (texCoord.x > .95f)
							pressed.Add("A Right");

						if (texCoord.y < .05f)
							pressed.Add("A Down");
						else if (texCoord.y > .95f)
							pressed.Add("A Up");
					}

				}
			}
		}

		// Process button press events here
		foreach (var button in pressed)
		{
			if (!previouslyPressed.Contains(button))
				emulator.inputProvider.AddInputEvent(new InputEvent(button, 1, Controller.Player1));
		}
		foreach (var button in previouslyPressed)
		{
			if (!pressed.Contains(button))
				emulator.inputProvider.AddInputEvent(new InputEvent(button, 0, Controller.Player1));
		}

		particleIndex = RaycastToParticle(obiSolver, ray, raycastRadiusScale);
		if (particleIndex >= 0)
		{
			if (Input.GetMouseButton(0))
			{
				// The force is overwritten each frame the button is held, not accumulated.
				obiSolver.externalForces[particleIndex] = ray.direction * dragForce;
			}

			if (Input.GetMouseButtonDown(1))
			{
				// The index is copied so the tween keeps acting on this particle after
				// particleIndex changes.
				var index = particleIndex;
				DOTween.To(() => (Vector3)obiSolver.externalForces[index],
					(Vector3 x) => obiSolver.externalForces[index] = x,
					ray.direction * pokeForce, pokeDuration).SetEase(Ease.OutExpo);
			}
		}
		else if (Input.GetMouseButtonDown(0))
		{
			Debug.LogWarning($"No particle hit");
		}
	}
	void SetCursor(Vector2 screenPos)
	{
		if (!emulator.IsRunning)
			return;
		var cursorAXAddr = 0xAFD9C + 0x20;
		var cursorAYAddr = 0xAFD9C + 0x28;
		// Normalized coordinates are scaled by 640 and 480, so (0.5, 0.25) gives cursorX 320 and
		// cursorY 120.
		cursorX = screenPos.x * 320 * 2;
		cursorY = screenPos.y * 240 * 2;
		emulator.WriteFloat(cursorAXAddr, cursorX, true);
		emulator.WriteFloat(cursorAYAddr, cursorY, true);
	}

	static int RaycastToParticle(ObiSolver solver, Ray ray, float radiusScale = 1)
	{
		int hit = -1;
		var minT = float.MaxValue;
		for (int i = 0; i < solver.positions.count; i++)
		{
			var s = solver.transform.localToWorldMatrix;
			var p = s.MultiplyPoint3x4(solver.positions[i]);
			var h = Obi.ObiUtils.ProjectPointLine(ray.origin, ray.origin + ray.direction, p, out var t, false);
			var d = Vector3.SqrMagnitude(p - h);
			if (t < 0)
				continue; // disregard
			// A particle counts when its squared distance from the ray is within (first principal
			// radius × radiusScale)², so radius 0.1 at scale 2 allows d up to 0.04. The smallest t
			// wins, and -1 means no particle was hit.
			var r = solver.principalRadii[i][0] * radiusScale;
			if (d <= r * r && t < minT)
			{
				minT = t;
				hit = i;
			}
		}
		return hit;
	}
}
