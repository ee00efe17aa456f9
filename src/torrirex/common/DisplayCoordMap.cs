using UnityEngine;
using UnityEngine.UI;

namespace torrirex.common
{
    /// <summary>
    /// Coordinate math shared by the subscene displays and the QEMU input providers: screen point
    /// → display surface (quad plane, mesh UV, RawImage rect) → texture UV → source or guest pixels.
    /// UVs are bottom-up, (0,0) at the lower-left corner of the texture.
    /// </summary>
    public static class DisplayCoordMap
    {
        /// <summary>
        /// Local-space size of the quad on this object: the XY size of its mesh's bounds, or 1×1
        /// (the Unity Quad) when it has no mesh.
        /// </summary>
        public static Vector2 DefaultUnityQuadSize(Transform transform)
        {
            if (transform != null && transform.TryGetComponent<MeshFilter>(out var filter) && filter.sharedMesh != null)
            {
                var size = filter.sharedMesh.bounds.size;
                if (size.x > 0f && size.y > 0f) return new Vector2(size.x, size.y);
            }

            return Vector2.one;
        }

        /// <summary>
        /// Casts the camera ray through <paramref name="screenPosition"/> onto the plane of the quad
        /// (local XY, centred, <paramref name="quadSize"/> in local units). False when the ray is
        /// parallel to the plane, or the plane lies behind the camera or beyond maxDistance.
        /// The UV is unclamped; inside tells whether it lies on the quad.
        /// </summary>
        public static bool TryMapQuad(
            Camera camera,
            Vector2 screenPosition,
            Transform quad,
            Vector2 quadSize,
            float maxDistance,
            out Vector2 uv,
            out bool inside)
        {
            uv = default;
            inside = false;
            if (camera == null || quad == null) return false;

            var ray = camera.ScreenPointToRay(screenPosition);
            var normal = quad.forward;
            float denominator = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(denominator) < 1e-6f) return false;

            float distance = Vector3.Dot(normal, quad.position - ray.origin) / denominator;
            if (distance < 0f || distance > maxDistance) return false;

            var local = quad.InverseTransformPoint(ray.origin + ray.direction * distance);
            uv = new Vector2(
                local.x / Mathf.Max(1e-6f, quadSize.x) + 0.5f,
                local.y / Mathf.Max(1e-6f, quadSize.y) + 0.5f);
            inside = uv.x >= 0f && uv.x <= 1f && uv.y >= 0f && uv.y <= 1f;
            return true;
        }

        /// <summary>
        /// Applies the edge mode to a quad UV: RequireInside rejects an outside hit, ClampToEdges
        /// moves it onto the nearest edge, AllowOutside keeps it unchanged.
        /// </summary>
        public static bool TryAcceptQuadUv(ref Vector2 uv, bool inside, QuadEdgeMode edgeMode)
        {
            if (inside) return true;
            switch (edgeMode)
            {
                case QuadEdgeMode.RequireInside:
                    return false;
                case QuadEdgeMode.ClampToEdges:
                    uv = new Vector2(Mathf.Clamp01(uv.x), Mathf.Clamp01(uv.y));
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Texture UV to the pixel space of the camera that renders into the texture: UV (0.5, 0.5)
        /// on a 1920×1080 texture is (960, 540).
        /// </summary>
        public static Vector2 UvToSourcePixels(Vector2 uv, Texture texture)
        {
            if (texture == null) return uv;
            return new Vector2(uv.x * texture.width, uv.y * texture.height);
        }

        /// <summary>
        /// Raycasts the MeshCollider and reads the UV of the hit, clamped to 0–1 and moved to the
        /// centre of its texel. The texel size comes from <paramref name="texture"/>, else from the
        /// renderer's main texture; without either the UV is left unsnapped.
        /// </summary>
        public static bool TryMapMeshTextureUv(
            MeshCollider target,
            Ray ray,
            float maxDistance,
            Renderer renderer,
            Texture texture,
            out RaycastHit hit,
            out Vector2 uv)
        {
            hit = default;
            uv = default;
            if (target == null || !target.enabled || !target.gameObject.activeInHierarchy) return false;
            if (!target.Raycast(ray, out hit, maxDistance)) return false;

            uv = new Vector2(Mathf.Clamp01(hit.textureCoord.x), Mathf.Clamp01(hit.textureCoord.y));
            if (texture == null) texture = GetMainTexture(renderer);
            if (texture != null && texture.width > 0 && texture.height > 0)
            {
                // Clamping puts uv = 1 on the last texel, not one past it.
                var texel = TextureUvToGuest(uv, texture.width, texture.height, false, true);
                uv = new Vector2((texel.x + 0.5f) / texture.width, (texel.y + 0.5f) / texture.height);
            }

            return true;
        }

        /// <summary>
        /// Maps a screen point into the RawImage: rectUv is 0–1 over its rect (unclamped),
        /// textureUv goes through its uvRect, and inside tells whether the point is on the rect.
        /// False when the point cannot be brought into the rect's plane.
        /// </summary>
        public static bool TryMapRawImage(
            RawImage image,
            Vector2 screenPosition,
            out Vector2 rectUv,
            out Vector2 textureUv,
            out bool inside)
        {
            rectUv = default;
            textureUv = default;
            inside = false;
            if (image == null) return false;

            var rectTransform = image.rectTransform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rectTransform, screenPosition, EventCamera(image.canvas), out var local))
            {
                return false;
            }

            var rect = rectTransform.rect;
            if (rect.width <= 0f || rect.height <= 0f) return false;

            rectUv = new Vector2((local.x - rect.xMin) / rect.width, (local.y - rect.yMin) / rect.height);
            inside = rectUv.x >= 0f && rectUv.x <= 1f && rectUv.y >= 0f && rectUv.y <= 1f;
            var uvRect = image.uvRect;
            textureUv = new Vector2(uvRect.x + rectUv.x * uvRect.width, uvRect.y + rectUv.y * uvRect.height);
            return true;
        }

        /// <summary>
        /// The subscene whose screen the canvas is drawn on: the one that contains the canvas, else
        /// (for a camera or world canvas) the one that contains its camera. Null on the main screen.
        /// </summary>
        public static Subscene ResolveSubsceneFromCanvas(Canvas canvas)
        {
            var subscene = canvas.ContainingSubscene();
            return subscene != null ? subscene : EventCamera(canvas).ContainingSubscene();
        }

        /// <summary>
        /// Texture UV to the pixel of a width×height grid, e.g. the guest framebuffer (top-left
        /// origin when flipTextureV): UV (0, 1) with flip on a 640×480 guest is (0, 0). With
        /// clampToEdges the result stays inside the grid.
        /// </summary>
        public static Vector2Int TextureUvToGuest(
            Vector2 uv,
            int width,
            int height,
            bool flipTextureV,
            bool clampToEdges)
        {
            float v = flipTextureV ? 1f - uv.y : uv.y;
            int x = Mathf.FloorToInt(uv.x * width);
            int y = Mathf.FloorToInt(v * height);
            if (clampToEdges)
            {
                x = Mathf.Clamp(x, 0, Mathf.Max(0, width - 1));
                y = Mathf.Clamp(y, 0, Mathf.Max(0, height - 1));
            }

            return new Vector2Int(x, y);
        }

        /// <summary>
        /// True when the texel at (u, v) has at least <paramref name="threshold"/> alpha. A
        /// RenderTexture is read one texel at a time through <paramref name="scratch"/>, which is
        /// created on first use (free it with <see cref="DestroyScratchTexture"/>). No texture passes.
        /// </summary>
        public static bool PassesAlphaHitTest(
            Texture texture,
            float u,
            float v,
            float threshold,
            ref Texture2D scratch)
        {
            if (texture == null || texture.width <= 0 || texture.height <= 0) return true;

            var texel = TextureUvToGuest(new Vector2(u, v), texture.width, texture.height, false, true);

            float alpha;
            if (texture is Texture2D texture2D)
            {
                alpha = texture2D.GetPixel(texel.x, texel.y).a;
            }
            else if (texture is RenderTexture renderTexture)
            {
                if (scratch == null) scratch = new Texture2D(1, 1, TextureFormat.RGBA32, false);

                var previousActive = RenderTexture.active;
                RenderTexture.active = renderTexture;
                scratch.ReadPixels(new Rect(texel.x, texel.y, 1, 1), 0, 0);
                RenderTexture.active = previousActive;
                alpha = scratch.GetPixel(0, 0).a;
            }
            else
            {
                return true;
            }

            return alpha >= threshold;
        }

        public static void DestroyScratchTexture(ref Texture2D scratch)
        {
            if (scratch == null) return;

            if (Application.isPlaying) Object.Destroy(scratch);
            else Object.DestroyImmediate(scratch);
            scratch = null;
        }

        /// <summary>The renderer material's texture: _BaseMap, then _MainTex, then mainTexture.</summary>
        public static Texture GetMainTexture(Renderer renderer)
        {
            var material = renderer != null ? renderer.sharedMaterial : null;
            if (material == null) return null;

            if (material.HasProperty("_BaseMap") && material.GetTexture("_BaseMap") != null) return material.GetTexture("_BaseMap");
            if (material.HasProperty("_MainTex") && material.GetTexture("_MainTex") != null) return material.GetTexture("_MainTex");
            return material.mainTexture;
        }

        /// <summary>
        /// Tests a screen point against the rect. contains tells whether it lies on the rect; with
        /// clampToBounds an outside point is moved to the nearest point of the rect (in screen space).
        /// False when the point cannot be brought into the rect's plane.
        /// </summary>
        public static bool TryConstrainToRectTransform(
            RectTransform rectTransform,
            Vector2 screenPosition,
            bool clampToBounds,
            out Vector2 constrainedPosition,
            out bool contains)
        {
            constrainedPosition = screenPosition;
            contains = false;
            if (rectTransform == null) return false;

            var camera = EventCamera(rectTransform.GetComponentInParent<Canvas>());
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, camera, out var local))
            {
                return false;
            }

            var rect = rectTransform.rect;
            contains = rect.Contains(local);
            if (clampToBounds && !contains)
            {
                var clamped = new Vector2(
                    Mathf.Clamp(local.x, rect.xMin, rect.xMax),
                    Mathf.Clamp(local.y, rect.yMin, rect.yMax));
                var world = rectTransform.TransformPoint(clamped);
                constrainedPosition = camera != null ? (Vector2)camera.WorldToScreenPoint(world) : (Vector2)world;
            }

            return true;
        }

        /// <summary>
        /// The camera that converts screen points for the canvas: null for a screen-space overlay
        /// canvas, which is in screen pixels already.
        /// </summary>
        static Camera EventCamera(Canvas canvas)
        {
            if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            return canvas.worldCamera;
        }
    }
}
