/*
 * Builds and drives a small hierarchy of collider-free primitives and a line renderer that
 * previews where an influencer would be placed. The constructor creates everything hidden under
 * the given parent and gives each visual its own transparent material. Show moves the root to the
 * preview pose and, by kind, shows either a slide box with an origin marker and direction arrow,
 * or a range disc with a footprint disc inside it, tinted by validity. Hide only deactivates the
 * root. Dispose destroys the materials and the root, because materials created with new Material
 * are not freed by destroying the GameObjects.
 */
using System;
using ProjSun.ECS.Components;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjSun.Gameplay
{
    internal sealed class PlacementPreviewVisuals : IDisposable
    {
        /// <summary>
        /// Cached property IDs; SetMaterialColor writes both _Color and _BaseColor, whichever the
        /// chosen shader has.
        /// </summary>
        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
        private static readonly int BaseColorPropertyId = Shader.PropertyToID("_BaseColor");
        /// <summary>
        /// These three are written only when the shader exposes them, in CreatePreviewMaterial.
        /// </summary>
        private static readonly int SurfacePropertyId = Shader.PropertyToID("_Surface");
        private static readonly int BlendPropertyId = Shader.PropertyToID("_Blend");
        private static readonly int ZWritePropertyId = Shader.PropertyToID("_ZWrite");

        /// <summary>
        /// Fill colors have low alpha; GetOutlineColor reuses a valid fill's RGB with alpha 0.95,
        /// while an invalid preview uses its own pair.
        /// </summary>
        private static readonly Color InvalidColor = new Color(1f, 0.28f, 0.28f, 0.55f);
        private static readonly Color InvalidOutlineColor = new Color(1f, 0.45f, 0.45f, 0.95f);
        private static readonly Color ValidAttractorColor = new Color(0.38f, 0.95f, 1f, 0.34f);
        private static readonly Color ValidRepulsorColor = new Color(1f, 0.60f, 0.30f, 0.34f);
        private static readonly Color ValidSlideColor = new Color(0.45f, 0.75f, 1f, 0.34f);
        /// <summary>
        /// Lifts the whole preview above the placement point; the arrow sits a further quarter of
        /// this above the root.
        /// </summary>
        private const float SurfaceOffset = 0.08f;
        /// <summary>
        /// Thicknesses are full visible heights; CylinderScale halves them because Unity's cylinder
        /// primitive is two units tall.
        /// </summary>
        private const float RangeThickness = 0.04f;
        private const float FootprintThickness = 0.08f;
        private const float SlideThickness = 0.12f;
        /// <summary>
        /// Lower limits so tiny footprints stay visible; ConfigureArrow also uses both as lower
        /// limits for the arrow's shaft and head.
        /// </summary>
        private const float MinimumCircleDiameter = 0.35f;
        private const float MinimumLineLength = 0.6f;
        private const float OriginMarkerDiameter = 0.45f;

        private readonly GameObject _root;
        private readonly Transform _rootTransform;
        private readonly Transform _rangeTransform;
        private readonly Renderer _rangeRenderer;
        private readonly Transform _footprintTransform;
        private readonly Renderer _footprintRenderer;
        private readonly Transform _slideTransform;
        private readonly Renderer _slideRenderer;
        private readonly Transform _originTransform;
        private readonly Renderer _originRenderer;
        private readonly LineRenderer _arrowRenderer;
        /// <summary>
        /// One material per visual so each can hold its own color without affecting the others.
        /// </summary>
        private readonly Material _rangeMaterial;
        private readonly Material _footprintMaterial;
        private readonly Material _slideMaterial;
        private readonly Material _originMaterial;
        private readonly Material _arrowMaterial;

        public PlacementPreviewVisuals(Transform parent)
        {
            _root = new GameObject("__PlacementPreview");
            // Keeps the preview out of saved scenes and builds.
            _root.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            _rootTransform = _root.transform;
            _rootTransform.SetParent(parent, false);
            // Starts inactive; the first Show call activates it.
            _root.SetActive(false);

            (_rangeTransform, _rangeRenderer) = CreatePrimitiveVisual(PrimitiveType.Cylinder, "Range", _rootTransform);
            (_footprintTransform, _footprintRenderer) = CreatePrimitiveVisual(PrimitiveType.Cylinder, "Footprint", _rootTransform);
            (_slideTransform, _slideRenderer) = CreatePrimitiveVisual(PrimitiveType.Cube, "Slide", _rootTransform);
            (_originTransform, _originRenderer) = CreatePrimitiveVisual(PrimitiveType.Cylinder, "Origin", _rootTransform);
            // The arrow is built separately because it is a LineRenderer, not a primitive mesh.
            _arrowRenderer = CreateArrowRenderer(_rootTransform);

            _rangeMaterial = CreatePreviewMaterial("PlacementPreview_Range");
            _footprintMaterial = CreatePreviewMaterial("PlacementPreview_Footprint");
            _slideMaterial = CreatePreviewMaterial("PlacementPreview_Slide");
            _originMaterial = CreatePreviewMaterial("PlacementPreview_Origin");
            _arrowMaterial = CreatePreviewMaterial("PlacementPreview_Arrow");
            // Assigned through sharedMaterial so each renderer uses exactly these instances, which
            // are the ones Dispose destroys.
            _rangeRenderer.sharedMaterial = _rangeMaterial;
            _footprintRenderer.sharedMaterial = _footprintMaterial;
            _slideRenderer.sharedMaterial = _slideMaterial;
            _originRenderer.sharedMaterial = _originMaterial;
            _arrowRenderer.sharedMaterial = _arrowMaterial;

            // Everything starts hidden; Show enables only the set that fits the preview's kind.
            SetRendererVisible(_rangeRenderer, false);
            SetRendererVisible(_footprintRenderer, false);
            SetRendererVisible(_slideRenderer, false);
            SetRendererVisible(_originRenderer, false);
            _arrowRenderer.enabled = false;
        }

        public void Show(in PlacementPreviewData preview)
        {
            // Activates only when needed, so repeated Show calls do not toggle the root each
            // frame.
            if (!_root.activeSelf)
                _root.SetActive(true);

            // Pose goes on the root, so all child offsets, scales and the local-space arrow follow
            // its rotation.
            _rootTransform.SetPositionAndRotation(
                preview.Position + Vector3.up * SurfaceOffset,
                preview.Rotation);

            var fillColor = GetFillColor(preview.Kind, preview.IsValid);
            var outlineColor = GetOutlineColor(preview.Kind, preview.IsValid);

            // Slide kind: for example HalfWidth 0.1 and HalfLength 2 give width max(0.2, 0.35) =
            // 0.35 and length max(4, 0.6) = 4.
            if (preview.Kind == InfluencerKind.Slide)
            {
                var slideWidth = Mathf.Max(preview.Footprint.HalfWidth * 2f, MinimumCircleDiameter);
                var slideLength = Mathf.Max(preview.Footprint.HalfLength * 2f, MinimumLineLength);

                SetRendererVisible(_rangeRenderer, false);
                SetRendererVisible(_footprintRenderer, false);
                SetRendererVisible(_slideRenderer, true);
                // The box is shifted along the root's local forward axis by the footprint's
                // ForwardOffset, while the origin marker stays at the root.
                _slideTransform.localPosition = new Vector3(0f, 0f, preview.Footprint.ForwardOffset);
                _slideTransform.localRotation = Quaternion.identity;
                _slideTransform.localScale = new Vector3(slideWidth, SlideThickness, slideLength);

                SetRendererVisible(_originRenderer, true);
                _originTransform.localPosition = Vector3.zero;
                _originTransform.localRotation = Quaternion.identity;
                // A thin disc marking the placement point itself.
                _originTransform.localScale = CylinderScale(OriginMarkerDiameter, 0.08f);
                ConfigureArrow(slideLength, slideWidth);
                _arrowRenderer.enabled = true;

                // The box takes the translucent fill color; the marker and arrow take the stronger
                // outline color.
                SetMaterialColor(_slideMaterial, fillColor);
                SetMaterialColor(_originMaterial, outlineColor);
                SetMaterialColor(_arrowMaterial, outlineColor);
                // Returning here leaves the range and footprint discs hidden, as set above.
                return;
            }

            // For example Radius 0.5 and EffectRadius 3 give a footprint of 1 and a range of 6;
            // with EffectRadius 0.2 the range becomes 1, so it is never smaller than the
            // footprint.
            var footprintDiameter = Mathf.Max(preview.Footprint.Radius * 2f, MinimumCircleDiameter);
            var rangeDiameter = Mathf.Max(preview.EffectRadius * 2f, footprintDiameter);

            // The same objects are reused across calls, so the slide-only parts must be switched
            // off when the kind changes.
            SetRendererVisible(_slideRenderer, false);
            SetRendererVisible(_originRenderer, false);
            _arrowRenderer.enabled = false;

            SetRendererVisible(_rangeRenderer, true);
            _rangeTransform.localPosition = Vector3.zero;
            _rangeTransform.localRotation = Quaternion.identity;
            _rangeTransform.localScale = CylinderScale(rangeDiameter, RangeThickness);

            SetRendererVisible(_footprintRenderer, true);
            _footprintTransform.localPosition = Vector3.zero;
            _footprintTransform.localRotation = Quaternion.identity;
            _footprintTransform.localScale = CylinderScale(footprintDiameter, FootprintThickness);

            SetMaterialColor(_rangeMaterial, fillColor);
            SetMaterialColor(_footprintMaterial, outlineColor);
        }

        public void Hide()
        {
            // Unity's null check also treats an already destroyed root as null, so Hide then does
            // nothing.
            if (_root != null && _root.activeSelf)
                _root.SetActive(false);
        }

        public void Dispose()
        {
            // Materials are destroyed explicitly because they are not children of the root.
            DestroyMaterial(_rangeMaterial);
            DestroyMaterial(_footprintMaterial);
            DestroyMaterial(_slideMaterial);
            DestroyMaterial(_originMaterial);
            DestroyMaterial(_arrowMaterial);

            if (_root != null)
                UnityEngine.Object.Destroy(_root);
        }

        /// <summary>
        /// Draws one open strip: tail to tip, back to the left barb, the tip again, then the right
        /// barb. For example length 4 and width 0.35 give shaft 4, head clamp(0.88, 0.35, 1.25) =
        /// 0.88 and half-width max(0.098, 0.35) = 0.35.
        /// </summary>
        private void ConfigureArrow(float length, float width)
        {
            var shaftLength = Mathf.Max(length, MinimumLineLength);
            var headLength = Mathf.Clamp(shaftLength * 0.22f, MinimumCircleDiameter, 1.25f);
            var headHalfWidth = Mathf.Max(width * 0.28f, MinimumCircleDiameter);
            // A height of 0.02 in root space, just above the root.
            var y = SurfaceOffset * 0.25f;

            _arrowRenderer.positionCount = 5;
            _arrowRenderer.SetPosition(0, new Vector3(0f, y, 0f));
            _arrowRenderer.SetPosition(1, new Vector3(0f, y, shaftLength));
            _arrowRenderer.SetPosition(2, new Vector3(-headHalfWidth, y, shaftLength - headLength));
            _arrowRenderer.SetPosition(3, new Vector3(0f, y, shaftLength));
            _arrowRenderer.SetPosition(4, new Vector3(headHalfWidth, y, shaftLength - headLength));
        }

        private static (Transform transform, Renderer renderer) CreatePrimitiveVisual(
            PrimitiveType primitiveType,
            string name,
            Transform parent)
        {
            // CreatePrimitive adds a collider, which is removed below so the preview takes no part
            // in physics or raycasts.
            var go = GameObject.CreatePrimitive(primitiveType);
            go.name = name;
            go.transform.SetParent(parent, false);

            var collider = go.GetComponent<Collider>();
            if (collider != null)
                UnityEngine.Object.Destroy(collider);

            var renderer = go.GetComponent<Renderer>();
            ConfigureRenderer(renderer);

            return (go.transform, renderer);
        }

        private static LineRenderer CreateArrowRenderer(Transform parent)
        {
            var go = new GameObject("Arrow");
            go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            go.transform.SetParent(parent, false);

            var renderer = go.AddComponent<LineRenderer>();
            // Local space, so the arrow points set by ConfigureArrow move and rotate with the
            // root.
            renderer.useWorldSpace = false;
            renderer.loop = false;
            // View alignment turns the line's width toward the camera.
            renderer.alignment = LineAlignment.View;
            renderer.textureMode = LineTextureMode.Stretch;
            renderer.widthMultiplier = 0.18f;
            renderer.numCapVertices = 4;
            renderer.numCornerVertices = 4;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // Stays off until Show handles a slide preview.
            renderer.enabled = false;
            return renderer;
        }

        private static Material CreatePreviewMaterial(string name)
        {
            // Tries Sprites/Default first and falls back to Unlit/Color when that shader is not
            // found.
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
                shader = Shader.Find("Unlit/Color");

            var material = new Material(shader);
            material.name = name;
            material.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            // The Transparent queue draws the preview after opaque geometry.
            material.renderQueue = (int)RenderQueue.Transparent;

            // Each value is written only if the shader has that property, so shaders without these
            // properties are left as they are.
            if (material.HasProperty(SurfacePropertyId))
                material.SetFloat(SurfacePropertyId, 1f);
            if (material.HasProperty(BlendPropertyId))
                material.SetFloat(BlendPropertyId, 0f);
            if (material.HasProperty(ZWritePropertyId))
                material.SetFloat(ZWritePropertyId, 0f);

            // The keywords are enabled whatever the shader is.
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
            // Starts white; Show sets the real colors.
            SetMaterialColor(material, Color.white);
            return material;
        }

        /// <summary>
        /// Turns off shadows, light and reflection probes, motion vectors and dynamic occlusion, so
        /// the preview does not cast or pick up lighting.
        /// </summary>
        private static void ConfigureRenderer(Renderer renderer)
        {
            if (renderer == null)
                return;

            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            renderer.allowOcclusionWhenDynamic = false;
        }

        private static void SetRendererVisible(Renderer renderer, bool visible)
        {
            if (renderer != null)
                renderer.enabled = visible;
        }

        /// <summary>
        /// For example diameter 1 and thickness 0.04 give scale (1, 0.02, 1), which is 0.04 units
        /// tall on the two-unit primitive.
        /// </summary>
        private static Vector3 CylinderScale(float diameter, float thickness)
        {
            return new Vector3(diameter, thickness * 0.5f, diameter);
        }

        /// <summary>
        /// An invalid preview always uses the invalid color; any kind other than Attractor or
        /// Repulsor, including Slide, gets the slide color.
        /// </summary>
        private static Color GetFillColor(InfluencerKind kind, bool isValid)
        {
            if (!isValid)
                return InvalidColor;

            return kind switch
            {
                InfluencerKind.Attractor => ValidAttractorColor,
                InfluencerKind.Repulsor => ValidRepulsorColor,
                _ => ValidSlideColor,
            };
        }

        private static Color GetOutlineColor(InfluencerKind kind, bool isValid)
        {
            if (!isValid)
                return InvalidOutlineColor;

            // For example a valid attractor's outline keeps the attractor RGB with alpha raised to
            // 0.95.
            var color = GetFillColor(kind, true);
            color.a = 0.95f;
            return color;
        }

        /// <summary>
        /// Writes both color names because which one exists depends on the shader that
        /// CreatePreviewMaterial found.
        /// </summary>
        private static void SetMaterialColor(Material material, Color color)
        {
            if (material == null)
                return;

            if (material.HasProperty(ColorPropertyId))
                material.SetColor(ColorPropertyId, color);

            if (material.HasProperty(BaseColorPropertyId))
                material.SetColor(BaseColorPropertyId, color);
        }

        private static void DestroyMaterial(Material material)
        {
            if (material != null)
                UnityEngine.Object.Destroy(material);
        }
    }
}
