using UnityEngine;

namespace Sketches
{
	public sealed class ComputerFluidSetup : MonoBehaviour
	{
		public enum SheetSizeMode
		{
			Manual = 0,
			[InspectorName("From Crop Rect")]
			FromCropRect = 1,
		}

		[SerializeField] private Obi.ObiEmitter emitter;
		[SerializeField] private Obi.ObiEmitterShapeCube emitterShape;
		[SerializeField] private torrirex.common.CursorForceBrush cursorForceZone;
		[SerializeField] private ObiFluidConfig fluidConfig;

		[Header("Sheet")]
		[SerializeField] private SheetSizeMode sheetSizeMode = SheetSizeMode.Manual;
		[SerializeField] private RectTransform cropRect;
		[SerializeField] private Camera cropViewCamera;
		[UnityEngine.Serialization.FormerlySerializedAs("boundaries")]
		[SerializeField] private CropBoundaryColliders cropBoundaries;
		[SerializeField, Min(0.01f)] private float sheetWidth = 10f;
		[SerializeField, Min(0.01f)] private float sheetHeight = 6f;
		[Tooltip("Gap between the sheet bounds and the fluid emitter, in world units.")]
		[SerializeField, Min(0f)] private float inset = 0.2f;

		[Header("Boundary Colliders")]
		[SerializeField] private bool enableColliders = true;
		[Tooltip("Wall thickness in local units of the boundary root.")]
		[SerializeField, Min(0.01f)] private float wallThickness = 1f;
		[SerializeField] private Transform boundaryRoot;

		[Header("Goop")]
		[Tooltip("3D lets goop pile up along the camera view axis (thickness). 2D locks particles to a flat plane.")]
		[SerializeField] private bool simulate3D = true;
		[Tooltip("When off, zeros the ObiSolver gravity (cached and restored when re-enabled).")]
		[SerializeField] private bool enableGravity = true;
		[Tooltip("Particle tint. Used for absorption / opaque shading via particle color.")]
		[SerializeField] private Color goopColor = new Color(0.05f, 0.05f, 0.05f, 1f);
		[Tooltip("Percentage of the sheet width and height covered by the initial fluid.")]
		[SerializeField, Range(1f, 100f)] private float percentCoverage = 90f;
		[Tooltip("Depth of the goop slab along the camera view axis (Z), in world units. Only used in 3D mode.")]
		[SerializeField, Min(0.05f)] private float thickness = 1.5f;
		[Tooltip("Approximate number of fluid particles across the sheet width.")]
		[SerializeField, Min(8)] private int particlesAcross = 16;

		[Header("Cursor Brush")]
		[SerializeField, Min(0.01f)] private float brushSize = 0.5f;
		[UnityEngine.Serialization.FormerlySerializedAs("brushForceRadiusMultiplier")]
		[SerializeField, Min(1f)] private float forceRadiusMultiplier = 2.4f;
		[SerializeField] private torrirex.common.CursorForceMode forceDrive = torrirex.common.CursorForceMode.Radial;
		[UnityEngine.Serialization.FormerlySerializedAs("brushConstantForce")]
		[Tooltip("Radial: always-on intensity. Motion: intensity scale per unit cursor speed.")]
		[SerializeField] private float constantForce = 0f;
		[UnityEngine.Serialization.FormerlySerializedAs("brushClickForce")]
		[Tooltip("Extra force while LMB held (Radial intensity or Motion speed-scale).")]
		[SerializeField] private float clickForce = 0f;
		[UnityEngine.Serialization.FormerlySerializedAs("brushClickImpulse")]
		[Tooltip("One-shot impulse on LMB down, lasting Impulse Duration.")]
		[SerializeField] private float clickImpulse = 0f;
		[UnityEngine.Serialization.FormerlySerializedAs("brushClickImpulseDuration")]
		[SerializeField, Min(0.01f)] private float impulseDuration = 0.08f;
		[Tooltip("Motion mode only: ignore cursor speeds at or below this (world units/sec).")]
		[SerializeField, Min(0f)] private float motionDeadzone = 0.01f;

		private Vector3 gravityWhenEnabled;

		private float Viscosity
		{
			get => BlueprintConfig != null ? BlueprintConfig.Viscosity : 0f;
			set
			{
				if (BlueprintConfig == null || Mathf.Approximately(BlueprintConfig.Viscosity, value))
				{
					return;
				}
				BlueprintConfig.Viscosity = value;
				PushBlueprintPhysics();
			}
		}

		private float SurfaceTension
		{
			get => BlueprintConfig != null ? BlueprintConfig.Polarity : 0f;
			set
			{
				if (BlueprintConfig == null || Mathf.Approximately(BlueprintConfig.Polarity, value))
				{
					return;
				}
				BlueprintConfig.Polarity = value;
				PushBlueprintPhysics();
			}
		}

		private float Pressure
		{
			get => BlueprintConfig != null ? BlueprintConfig.Pressure : 0f;
			set
			{
				if (BlueprintConfig == null || Mathf.Approximately(BlueprintConfig.Pressure, value))
				{
					return;
				}
				BlueprintConfig.Pressure = value;
				PushBlueprintPhysics();
			}
		}

		private float Friction
		{
			get => CollisionMaterialConfig != null ? CollisionMaterialConfig.Friction : 0f;
			set
			{
				if (CollisionMaterialConfig == null || Mathf.Approximately(CollisionMaterialConfig.Friction, value))
				{
					return;
				}
				CollisionMaterialConfig.Friction = value;
				PushCollisionPhysics();
			}
		}

		private float Stickiness
		{
			get => CollisionMaterialConfig != null ? CollisionMaterialConfig.Stickiness : 0f;
			set
			{
				if (CollisionMaterialConfig == null || Mathf.Approximately(CollisionMaterialConfig.Stickiness, value))
				{
					return;
				}
				CollisionMaterialConfig.Stickiness = value;
				PushCollisionPhysics();
			}
		}

		public ObiFluidConfig FluidConfig => fluidConfig;

		public ObiFluidBlueprintConfig BlueprintConfig => fluidConfig != null ? fluidConfig.Blueprint : null;

		public ObiFluidCollisionMaterialConfig CollisionMaterialConfig => fluidConfig != null ? fluidConfig.CollisionMaterial : null;

		public ObiFluidRenderingConfig RenderingConfig => fluidConfig != null ? fluidConfig.Rendering : null;

		private bool HasFluidConfig => fluidConfig != null && BlueprintConfig != null && CollisionMaterialConfig != null;

		private void PushBlueprintPhysics()
		{
			if (BlueprintConfig == null)
			{
				return;
			}

			BlueprintConfig.ApplyFluidProperties();
			MarkConfigDirty(BlueprintConfig);
			ApplyTuningToActiveParticles();
		}

		private void PushCollisionPhysics()
		{
			if (CollisionMaterialConfig == null)
			{
				return;
			}

			CollisionMaterialConfig.Apply();
			MarkConfigDirty(CollisionMaterialConfig);
			SyncBoundaryColliders();
		}

		private static void MarkConfigDirty(Object config)
		{
#if UNITY_EDITOR
			if (config != null)
			{
				UnityEditor.EditorUtility.SetDirty(config);
			}
#endif
		}

		private void Reset()
		{
			cropBoundaries = GetComponent<CropBoundaryColliders>();
			emitter = GetComponentInChildren<Obi.ObiEmitter>(true);
			emitterShape = GetComponentInChildren<Obi.ObiEmitterShapeCube>(true);
			cursorForceZone = GetComponentInChildren<torrirex.common.CursorForceBrush>(true);
			fluidConfig = GetComponentInChildren<ObiFluidConfig>(true);
			boundaryRoot = transform.Find("BoundaryColliders") ?? transform.Find("PictureFrame/Content/BoundaryColliders");
			if (cropBoundaries != null || cropRect != null)
			{
				sheetSizeMode = SheetSizeMode.FromCropRect;
			}
		}

		private void Start()
		{
			ApplyTuning(false);
		}

		private void Update()
		{
			if (TuningChanged())
			{
				ApplyTuning(Application.isPlaying && !float.IsNaN(lastPercentCoverage));
			}
		}

		private bool TuningChanged()
		{
			return (simulate3D ? 1 : 0) != lastSimulate3D ||
				(enableGravity ? 1 : 0) != lastEnableGravity ||
				goopColor != lastGoopColor ||
				!Mathf.Approximately(percentCoverage, lastPercentCoverage) ||
				!Mathf.Approximately(thickness, lastThickness) ||
				particlesAcross != lastParticlesAcross ||
				(int)forceDrive != lastForceDrive ||
				!Mathf.Approximately(brushSize, lastBrushSize) ||
				!Mathf.Approximately(forceRadiusMultiplier, lastForceRadiusMultiplier) ||
				!Mathf.Approximately(constantForce, lastConstantForce) ||
				!Mathf.Approximately(clickForce, lastClickForce) ||
				!Mathf.Approximately(clickImpulse, lastClickImpulse) ||
				!Mathf.Approximately(impulseDuration, lastImpulseDuration) ||
				!Mathf.Approximately(motionDeadzone, lastMotionDeadzone) ||
				(int)sheetSizeMode != lastSheetSizeMode ||
				!Mathf.Approximately(sheetWidth, lastSheetWidth) ||
				!Mathf.Approximately(sheetHeight, lastSheetHeight) ||
				!Mathf.Approximately(inset, lastInset) ||
				(enableColliders ? 1 : 0) != lastEnableColliders ||
				!Mathf.Approximately(wallThickness, lastWallThickness);
		}

		private void ApplyTuning(bool restartSheet)
		{
			if (emitter == null)
			{
				emitter = GetComponentInChildren<Obi.ObiEmitter>(true);
			}
			if (cursorForceZone == null)
			{
				cursorForceZone = GetComponentInChildren<torrirex.common.CursorForceBrush>(true);
			}

			if (fluidConfig != null)
			{
				fluidConfig.Apply();
			}

			var blueprintConfig = BlueprintConfig;
			var collisionMaterialConfig = CollisionMaterialConfig;

			if (emitter != null)
			{
				if (emitterShape == null)
				{
					emitterShape = GetComponentInChildren<Obi.ObiEmitterShapeCube>(true);
				}
				if (emitterShape != null)
				{
					emitterShape.color = goopColor;
				}
				if (blueprintConfig != null && blueprintConfig.Target != null && emitter.emitterBlueprint != blueprintConfig.Target)
				{
					emitter.emitterBlueprint = blueprintConfig.Target;
				}
				if (collisionMaterialConfig != null && collisionMaterialConfig.Target != null && emitter.collisionMaterial != collisionMaterialConfig.Target)
				{
					emitter.collisionMaterial = collisionMaterialConfig.Target;
				}
			}

			if (cursorForceZone != null)
			{
				cursorForceZone.Mode = forceDrive;
				cursorForceZone.ForceRadiusMultiplier = forceRadiusMultiplier;
				cursorForceZone.BrushSize = brushSize;
				cursorForceZone.ConstantForce = constantForce;
				cursorForceZone.LeftDragForce = clickForce;
				cursorForceZone.LeftClickImpulse = clickImpulse;
				cursorForceZone.ClickImpulseDuration = impulseDuration;
				cursorForceZone.MotionDeadzone = motionDeadzone;
			}

			SyncEmitterSheet();
			SyncBoundaryColliders();
			ApplyGravity();
			ApplyTuningToActiveParticles();
			bool simulate3DChanged = (simulate3D ? 1 : 0) != lastSimulate3D;
			bool sheetChanged = !Mathf.Approximately(percentCoverage, lastPercentCoverage) ||
				!Mathf.Approximately(thickness, lastThickness) ||
				particlesAcross != lastParticlesAcross ||
				(int)sheetSizeMode != lastSheetSizeMode ||
				!Mathf.Approximately(sheetWidth, lastSheetWidth) ||
				!Mathf.Approximately(sheetHeight, lastSheetHeight) ||
				!Mathf.Approximately(inset, lastInset);
			if (restartSheet && (simulate3DChanged || sheetChanged) && emitter != null && emitter.isLoaded)
			{
				emitter.KillAll();
			}

			lastSimulate3D = simulate3D ? 1 : 0;
			lastEnableGravity = enableGravity ? 1 : 0;
			lastGoopColor = goopColor;
			lastPercentCoverage = percentCoverage;
			lastThickness = thickness;
			lastParticlesAcross = particlesAcross;
			lastBrushSize = brushSize;
			lastForceRadiusMultiplier = forceRadiusMultiplier;
			lastForceDrive = (int)forceDrive;
			lastConstantForce = constantForce;
			lastClickForce = clickForce;
			lastClickImpulse = clickImpulse;
			lastImpulseDuration = impulseDuration;
			lastMotionDeadzone = motionDeadzone;
			lastSheetSizeMode = (int)sheetSizeMode;
			lastSheetWidth = sheetWidth;
			lastSheetHeight = sheetHeight;
			lastInset = inset;
			lastEnableColliders = enableColliders ? 1 : 0;
			lastWallThickness = wallThickness;
		}

		private void ApplyTuningToActiveParticles()
		{
			var blueprintConfig = BlueprintConfig;
			if (emitter == null || !emitter.isLoaded || emitter.solver == null || blueprintConfig == null)
			{
				return;
			}

			float polarity = blueprintConfig.Polarity;
			float viscosity = blueprintConfig.Viscosity;
			float pressure = blueprintConfig.Pressure;
			for (int i = 0; i < emitter.activeParticleCount; i++)
			{
				int solverIndex = emitter.solverIndices[i];
				var material = emitter.solver.fluidMaterials[solverIndex];
				material.y = polarity;
				material.z = viscosity;
				material.w = pressure;
				emitter.solver.fluidMaterials[solverIndex] = material;
				emitter.solver.colors[solverIndex] = goopColor;
			}
		}

		[ContextMenu("Sync Emitter Sheet")]
		public void SyncEmitterSheet()
		{
			if (emitterShape == null)
			{
				emitterShape = GetComponentInChildren<Obi.ObiEmitterShapeCube>(true);
			}
			if (emitter == null)
			{
				emitter = GetComponentInChildren<Obi.ObiEmitter>(true);
			}
			if (emitterShape == null || emitter == null)
			{
				return;
			}

			ApplySolverMode();

			if (!TryGetSheetBounds(out Vector2 bounds))
			{
				return;
			}

			float coverage = percentCoverage * 0.01f;
			float width = Mathf.Max(0.01f, (bounds.x - inset * 2f) * coverage);
			float height = Mathf.Max(0.01f, (bounds.y - inset * 2f) * coverage);
			float depth = Mathf.Max(0.05f, thickness - inset * 2f);
			float dimensions = simulate3D ? 3f : 2f;
			float smoothingRadius = width / Mathf.Max(8, particlesAcross);

			var blueprintConfig = BlueprintConfig;
			if (blueprintConfig != null)
			{
				blueprintConfig.Resolution = 1f / Mathf.Pow(10f * smoothingRadius, dimensions);
				blueprintConfig.RestDensity = 1f / Mathf.Pow(smoothingRadius, dimensions);
				blueprintConfig.Apply();

				int particlesAcrossExact = 2 * Mathf.FloorToInt(width / smoothingRadius * 0.5f) + 1;
				int particlesAcrossHeightExact = 2 * Mathf.FloorToInt(height / smoothingRadius * 0.5f) + 1;
				int particlesAcrossThicknessExact = simulate3D ? Mathf.Max(1, Mathf.CeilToInt(depth / smoothingRadius) + 1) : 1;
				int predictedParticles = particlesAcrossExact * particlesAcrossHeightExact * particlesAcrossThicknessExact;
				if (predictedParticles > blueprintConfig.Capacity)
				{
					Debug.LogError(
						$"Fluid slab needs {predictedParticles} particles but blueprint " +
						$"capacity is only {blueprintConfig.Capacity}. Lower Particles Across " +
						"or Thickness, or raise the blueprint capacity.", blueprintConfig);
				}
			}

			emitterShape.size = new Vector3(width, height, simulate3D ? depth : smoothingRadius);
			emitterShape.Emitter = emitter;
			emitter.UpdateEmitter();
		}

		[ContextMenu("Sync Boundary Colliders")]
		public void SyncBoundaryColliders()
		{
			if (boundaryRoot == null)
			{
				boundaryRoot = transform.Find("BoundaryColliders") ?? transform.Find("PictureFrame/Content/BoundaryColliders");
			}

			if (boundaryRoot == null)
			{
				if (!enableColliders)
				{
					return;
				}
				var boundaryRootGO = new GameObject("BoundaryColliders");
				boundaryRootGO.transform.SetParent(transform, false);
				boundaryRoot = boundaryRootGO.transform;
			}

			if (!enableColliders)
			{
				if (boundaryRoot.gameObject.activeSelf)
				{
					boundaryRoot.gameObject.SetActive(false);
				}
				return;
			}

			if (!boundaryRoot.gameObject.activeSelf)
			{
				boundaryRoot.gameObject.SetActive(true);
			}

			if (!TryGetSheetBounds(out Vector2 sheetBounds))
			{
				return;
			}

			Vector3 parentScale = boundaryRoot.lossyScale;
			float parentX = Mathf.Max(0.00001f, Mathf.Abs(parentScale.x));
			float parentY = Mathf.Max(0.00001f, Mathf.Abs(parentScale.y));
			float parentZ = Mathf.Max(0.00001f, Mathf.Abs(parentScale.z));
			float localWidth = sheetBounds.x / parentX;
			float localHeight = sheetBounds.y / parentY;
			float localWallThickness = wallThickness / parentX;
			float localWallThicknessY = wallThickness / parentY;
			float localWallThicknessZ = wallThickness / parentZ;
			float localSlabDepth = (simulate3D ? thickness : wallThickness) / parentZ;
			float wallDepth = simulate3D ? localSlabDepth + localWallThicknessZ * 2f : localWallThicknessZ * 2f;
			float frontBackOffset = localSlabDepth * 0.5f;
			var material = CollisionMaterialConfig != null ? CollisionMaterialConfig.Target : null;
			if (material == null && emitter != null)
			{
				material = emitter.collisionMaterial;
			}

			ConfigureWall("Left", new Vector3(-localWidth * 0.5f - localWallThickness * 0.5f, 0f, 0f), new Vector3(localWallThickness, localHeight + localWallThicknessY * 2f, wallDepth), material);
			ConfigureWall("Right", new Vector3(localWidth * 0.5f + localWallThickness * 0.5f, 0f, 0f), new Vector3(localWallThickness, localHeight + localWallThicknessY * 2f, wallDepth), material);
			ConfigureWall("Bottom", new Vector3(0f, -localHeight * 0.5f - localWallThicknessY * 0.5f, 0f), new Vector3(localWidth, localWallThicknessY, wallDepth), material);
			ConfigureWall("Top", new Vector3(0f, localHeight * 0.5f + localWallThicknessY * 0.5f, 0f), new Vector3(localWidth, localWallThicknessY, wallDepth), material);
			SetWallActive("Back", simulate3D);
			SetWallActive("Front", simulate3D);
			if (simulate3D)
			{
				ConfigureWall("Back", new Vector3(0f, 0f, frontBackOffset + localWallThicknessZ * 0.5f), new Vector3(localWidth + localWallThickness * 2f, localHeight + localWallThicknessY * 2f, localWallThicknessZ), material);
				ConfigureWall("Front", new Vector3(0f, 0f, -frontBackOffset - localWallThicknessZ * 0.5f), new Vector3(localWidth + localWallThickness * 2f, localHeight + localWallThicknessY * 2f, localWallThicknessZ), material);
			}

			if (cropBoundaries != null)
			{
				cropBoundaries.EnableDepthCaps = simulate3D;
				cropBoundaries.SlabDepth = simulate3D ? thickness : 0.1f;
			}
		}

		[ContextMenu("Copy Sheet Size From Crop")]
		public void CopySheetSizeFromCrop()
		{
			if (!TryResolveCropSize(out Vector2 size) || size.x <= 0f || size.y <= 0f)
			{
				Debug.LogWarning("Could not resolve crop size.", this);
				return;
			}

			sheetWidth = size.x;
			sheetHeight = size.y;
			sheetSizeMode = SheetSizeMode.Manual;
			SyncEmitterSheet();
			SyncBoundaryColliders();
		}

		private bool TryGetSheetBounds(out Vector2 size)
		{
			size = default;

			if (sheetSizeMode == SheetSizeMode.FromCropRect)
			{
				if (TryResolveCropSize(out size) && size.x > 0f && size.y > 0f)
				{
					return true;
				}
				Debug.LogWarning("From Crop Rect selected but crop size is unavailable; using manual Sheet Width / Height.", this);
			}

			size = new Vector2(sheetWidth, sheetHeight);
			return size.x > 0f && size.y > 0f;
		}

		private bool TryResolveCropSize(out Vector2 size)
		{
			size = default;

			if (cropBoundaries != null)
			{
				cropBoundaries.SyncBoundaryColliders();
				size = cropBoundaries.InteriorSize;
				if (size.x > 0f && size.y > 0f)
				{
					return true;
				}
			}

			if (cropRect == null)
			{
				return false;
			}

			Camera resolvedCamera = cropViewCamera != null
				? cropViewCamera
				: cropBoundaries != null ? cropBoundaries.ViewCamera : null;
			if (resolvedCamera != null && resolvedCamera.orthographic && cropBoundaries != null &&
				cropBoundaries.TryGetCropUvRect(out Rect uvRect))
			{
				float viewHeight = resolvedCamera.orthographicSize * 2f;
				float aspect = resolvedCamera.targetTexture != null
					? resolvedCamera.targetTexture.width / (float)resolvedCamera.targetTexture.height
					: resolvedCamera.aspect;
				float viewWidth = viewHeight * aspect;
				size = new Vector2(uvRect.width * viewWidth, uvRect.height * viewHeight);
				return size.x > 0f && size.y > 0f;
			}

			Vector3 worldScale = cropRect.lossyScale;
			Rect rect = cropRect.rect;
			size = new Vector2(Mathf.Abs(rect.width * worldScale.x), Mathf.Abs(rect.height * worldScale.y));
			return size.x > 0f && size.y > 0f;
		}

		private void SetWallActive(string wallName, bool active)
		{
			var wall = boundaryRoot != null ? boundaryRoot.Find(wallName) : null;
			if (wall != null && wall.gameObject.activeSelf != active)
			{
				wall.gameObject.SetActive(active);
			}
		}

		private void ConfigureWall(string wallName, Vector3 localPosition, Vector3 size, Obi.ObiCollisionMaterial material)
		{
			var wall = EnsureWall(wallName);
			if (wall == null)
			{
				return;
			}

			wall.localPosition = localPosition;
			wall.localRotation = Quaternion.identity;
			wall.localScale = Vector3.one;

			var box = wall.GetComponent<BoxCollider>();
			box.center = Vector3.zero;
			box.size = size;
			box.isTrigger = false;

			var obiCollider = wall.GetComponent<Obi.ObiCollider>();
			if (material != null && obiCollider.CollisionMaterial != material)
			{
				obiCollider.CollisionMaterial = material;
			}
		}

		private Transform EnsureWall(string wallName)
		{
			if (boundaryRoot == null)
			{
				return null;
			}

			var wall = boundaryRoot.Find(wallName);
			if (wall == null)
			{
				var wallGO = new GameObject(wallName);
				wall = wallGO.transform;
				wall.SetParent(boundaryRoot, false);
			}

			if (!wall.TryGetComponent<BoxCollider>(out var box))
			{
				box = wall.gameObject.AddComponent<BoxCollider>();
			}

			if (!wall.TryGetComponent<Obi.ObiCollider>(out var obiCollider))
			{
				obiCollider = wall.gameObject.AddComponent<Obi.ObiCollider>();
			}

			if (!wall.gameObject.activeSelf)
			{
				wall.gameObject.SetActive(true);
			}

			return wall;
		}

		private Obi.ObiSolver ResolveSolver()
		{
			var solver = emitter != null ? emitter.solver : null;
			if (solver == null)
			{
				solver = GetComponentInChildren<Obi.ObiSolver>(true);
			}
			return solver;
		}

		private void ApplyGravity()
		{
			Obi.ObiSolver solver = ResolveSolver();
			if (solver == null)
			{
				return;
			}

			if (enableGravity)
			{
				if (gravityWhenEnabled == Vector3.zero && solver.gravity != Vector3.zero)
				{
					gravityWhenEnabled = solver.gravity;
				}
				if (gravityWhenEnabled != Vector3.zero)
				{
					solver.gravity = gravityWhenEnabled;
				}
			}
			else
			{
				if (solver.gravity != Vector3.zero)
				{
					gravityWhenEnabled = solver.gravity;
				}
				solver.gravity = Vector3.zero;
			}
		}

		private void ApplySolverMode()
		{
			Obi.ObiSolver solver = ResolveSolver();
			if (solver == null)
			{
				return;
			}

			Oni.SolverParameters.Mode mode = simulate3D
				? Oni.SolverParameters.Mode.Mode3D
				: Oni.SolverParameters.Mode.Mode2D;
			if (solver.parameters.mode == mode)
			{
				return;
			}

			Oni.SolverParameters parameters = solver.parameters;
			parameters.mode = mode;
			solver.parameters = parameters;
		}

		private int lastSimulate3D = -1;
		private int lastEnableGravity = -1;
		private Color lastGoopColor = new Color(float.NaN, 0f, 0f, 0f);
		private float lastPercentCoverage = float.NaN;
		private float lastThickness = float.NaN;
		private int lastParticlesAcross = int.MinValue;
		private float lastBrushSize = float.NaN;
		private float lastForceRadiusMultiplier = float.NaN;
		private int lastForceDrive = int.MinValue;
		private float lastConstantForce = float.NaN;
		private float lastClickForce = float.NaN;
		private float lastClickImpulse = float.NaN;
		private float lastImpulseDuration = float.NaN;
		private float lastMotionDeadzone = float.NaN;
		private int lastSheetSizeMode = int.MinValue;
		private float lastSheetWidth = float.NaN;
		private float lastSheetHeight = float.NaN;
		private float lastInset = float.NaN;
		private int lastEnableColliders = -1;
		private float lastWallThickness = float.NaN;
	}
}
