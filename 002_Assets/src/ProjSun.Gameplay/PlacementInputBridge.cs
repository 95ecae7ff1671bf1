/*
 * Turns mouse and keyboard input into placement requests for the entity world, and keeps a live
 * preview of where the next influencer would land. Each frame, Update applies Q/E yaw steps for
 * slides and then re-evaluates the preview. A click runs the selection, UI and projection checks
 * again and, if they pass, appends to the request buffer and lowers that kind's remaining count.
 * The preview and the click share the same ground projection, which hits a horizontal plane and
 * then lifts the point to the highest terrain polygon under it. They also share the same overlap
 * test against live entities and against requests still waiting in the buffer.
 */
using System;
using ProjSun.ECS;
using ProjSun.ECS.Components;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace ProjSun.Gameplay
{
    /// <summary>
    /// Owns the click-to-place flow. It tracks which influencer kind is selected, through public calls
    /// or the <c>PlacementInput</c> action map. It projects the mouse onto the world ground plane and the
    /// terrain polygons. It then writes a <c>PlacementRequest</c> into the singleton entity's buffer for
    /// the spawner to consume.
    /// </summary>
    public sealed class PlacementInputBridge : MonoBehaviour
    {
        /// <summary>
        /// Below this, the ray is treated as parallel to the ground plane, because dividing by its
        /// vertical component would give a huge or infinite distance.
        /// </summary>
        private const float MinRayDirectionY = 0.00001f;

        [Tooltip("Camera used to raycast the mouse into world space. Defaults to Camera.main.")]
        public Camera Camera;

        [Tooltip("World-space Y coordinate of the ground plane the mouse is projected onto.")]
        public float GroundY = 0f;

        /// <summary>
        /// Remaining uses per kind. IsPlacementAllowed refuses a kind once its count reaches zero,
        /// and each queued request decrements it, so with 3 the fourth attractor click is ignored.
        /// </summary>
        public int AttractorLimit = 3;
        public int RepulsorLimit = 3;
        public int SlideLimit = 3;

        [Tooltip("Yaw step in degrees when rotating a selected slide with Q/E.")]
        [Min(1f)]
        public float SlideRotationStepDegrees = 15f;

        private PlacementInput _input;
        /// <summary>
        /// Null means nothing is selected, and then clicks and the preview do nothing.
        /// </summary>
        private InfluencerKind? _selectedKind;
        /// <summary>
        /// Yaw picked with Q/E for slides, kept in [0, 360) degrees; null means follow the camera
        /// heading. It is reset when slide is newly selected or when the selection is cleared.
        /// </summary>
        private float? _slideYawOverrideDegrees;
        /// <summary>
        /// Optional gate checked before the per-kind limits; when null, every kind goes on to the
        /// limit check.
        /// </summary>
        private Predicate<InfluencerKind> _placementValidator;
        /// <summary>
        /// Terrain polygons flattened to world XZ, built lazily and rebuilt only while null or
        /// empty.
        /// </summary>
        private TerrainSurface[] _terrainSurfaces;
        private PlacementPreviewVisuals _previewVisuals;

        public InfluencerKind? SelectedKind => _selectedKind;
        public event Action<InfluencerKind?> OnSelectionChanged;

        /// <summary>
        /// Fires after a placement request has been queued to the buffer successfully. Listeners
        /// can react to placements without binding to buffer structure.
        /// </summary>
        public event Action<InfluencerKind> OnPlacementRequested;

        private void Awake()
        {
            // Camera.main is resolved only here, so a camera that appears later must be assigned
            // to the field directly.
            if (Camera == null) Camera = Camera.main;
            // Unity runs Awake before OnEnable, so the subscriptions in OnEnable always find this
            // instance.
            _input = new PlacementInput();
            _previewVisuals = new PlacementPreviewVisuals(transform);
        }

        /// <summary>
        /// Selects an influencer kind for the next map click. Safe to call from any
        /// toolbar or UI callback - nothing about this is Input-System-specific.
        /// </summary>
        public void SelectKind(InfluencerKind kind)
        {
            // A kind that is used up or rejected by the validator leaves the current selection as
            // it was.
            if (!IsPlacementAllowed(kind)) return;
            // Coming to slide from another kind or from nothing drops any earlier Q/E yaw, so the
            // new slide starts at the camera heading; reselecting slide keeps the yaw.
            if (kind == InfluencerKind.Slide && _selectedKind != InfluencerKind.Slide)
                _slideYawOverrideDegrees = null;

            _selectedKind = kind;
            OnSelectionChanged?.Invoke(_selectedKind);
        }

        public void ToggleKind(InfluencerKind kind)
        {
            // The equality check runs before the allowed check, so a kind can still be toggled off
            // after its limit has run out.
            if (_selectedKind == kind) { ClearSelection(); return; }
            if (!IsPlacementAllowed(kind)) return;
            if (kind == InfluencerKind.Slide && _selectedKind != InfluencerKind.Slide)
                _slideYawOverrideDegrees = null;
            _selectedKind = kind;
            OnSelectionChanged?.Invoke(_selectedKind);
        }

        public void SetPlacementValidator(Predicate<InfluencerKind> validator)
        {
            _placementValidator = validator;
            // A new validator can revoke the selected kind at once, so the selection is cleared
            // instead of staying on a kind that clicks would refuse.
            if (_selectedKind.HasValue && !IsPlacementAllowed(_selectedKind.Value))
                ClearSelection();
        }

        public void ClearSelection()
        {
            _selectedKind = null;
            _slideYawOverrideDegrees = null;
            // The visuals are null after OnDestroy, hence the null-conditional call.
            _previewVisuals?.Hide();
            OnSelectionChanged?.Invoke(_selectedKind);
        }

        private void Update()
        {
            // Rotation is applied before the preview, so a Q/E press shows in the same frame's
            // preview.
            HandleSlideRotationInput();
            UpdatePlacementPreview();
        }

        private void OnEnable()
        {
            _input.Placement.Click.performed        += OnClick;
            _input.Placement.Cancel.performed       += OnCancel;
            _input.Placement.SelectAttractor.performed += OnSelectAttractor;
            _input.Placement.SelectRepulsor.performed  += OnSelectRepulsor;
            _input.Placement.SelectSlide.performed     += OnSelectSlide;
            _input.Placement.Enable();
        }

        private void OnDisable()
        {
            _input.Placement.Click.performed        -= OnClick;
            _input.Placement.Cancel.performed       -= OnCancel;
            _input.Placement.SelectAttractor.performed -= OnSelectAttractor;
            _input.Placement.SelectRepulsor.performed  -= OnSelectRepulsor;
            _input.Placement.SelectSlide.performed     -= OnSelectSlide;
            _input.Placement.Disable();
            // Update stops while disabled, so the preview is hidden here or it would stay frozen
            // on screen.
            _previewVisuals?.Hide();
        }

        private void OnDestroy()
        {
            _previewVisuals?.Dispose();
            _previewVisuals = null;
            // Nulling both fields lets the null-conditional guards elsewhere skip them after
            // destruction.
            _input?.Dispose();
            _input = null;
        }

        private void OnSelectAttractor(InputAction.CallbackContext _) => SelectKind(InfluencerKind.Attractor);
        private void OnSelectRepulsor (InputAction.CallbackContext _) => SelectKind(InfluencerKind.Repulsor);
        private void OnSelectSlide    (InputAction.CallbackContext _) => SelectKind(InfluencerKind.Slide);
        private void OnCancel         (InputAction.CallbackContext _) => ClearSelection();

        private void OnClick(InputAction.CallbackContext _)
        {
            // The allowed check is repeated because limits or the validator may have changed since
            // the kind was selected.
            if (!_selectedKind.HasValue) return;
            InfluencerKind kind = _selectedKind.Value;
            if (!IsPlacementAllowed(kind)) return;
            // Stops a click on a UI element, such as a toolbar button, from also placing into the
            // world.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;
            if (Camera == null || Mouse.current == null) return;

            if (!TryProjectMouseToGround(out float3 worldPos)) return;

            quaternion rot = GetPlacementRotation(kind);
            if (!TryQueuePlacementRequest(kind, worldPos, rot)) return;

            // Raised only after the request was written and the limit decremented.
            OnPlacementRequested?.Invoke(kind);
        }

        private bool TryProjectMouseToGround(out float3 worldPos)
        {
            Vector2 screen = Mouse.current.position.ReadValue();
            Ray ray = Camera.ScreenPointToRay(new Vector3(screen.x, screen.y, 0f));

            if (Mathf.Abs(ray.direction.y) < MinRayDirectionY) { worldPos = default; return false; }
            // Distance along the ray to the plane y = GroundY. With origin y 10, direction y -0.5
            // and GroundY 0, dist = (0 - 10) / -0.5 = 20.
            float dist = (GroundY - ray.origin.y) / ray.direction.y;
            // A negative distance means the plane is behind the camera, for example when the mouse
            // ray points upward.
            if (dist < 0f) { worldPos = default; return false; }

            Vector3 projected = ray.origin + ray.direction * dist;
            // The terrain step replaces y with the surface height or rejects the point, so GroundY
            // only sets where the ray meets XZ.
            return TryProjectToTerrainSurface(projected, out worldPos);
        }

        private void HandleSlideRotationInput()
        {
            if (_selectedKind != InfluencerKind.Slide) return;

            Keyboard keyboard = Keyboard.current;
            if (keyboard == null) return;

            float deltaDegrees = 0f;
            if (keyboard.qKey.wasPressedThisFrame) deltaDegrees -= SlideRotationStepDegrees;
            if (keyboard.eKey.wasPressedThisFrame) deltaDegrees += SlideRotationStepDegrees;
            // Q subtracts a step and E adds one, so pressing both in the same frame cancels out
            // and nothing changes.
            if (Mathf.Abs(deltaDegrees) < 0.001f) return;

            // The first press starts from the camera yaw. With camera yaw -10 and step 15, E gives
            // 5 and Q gives -25, which is normalized to 335.
            float currentYaw = _slideYawOverrideDegrees ?? ComputeCameraYawDegrees();
            _slideYawOverrideDegrees = NormalizeYawDegrees(currentYaw + deltaDegrees);
        }

        private void UpdatePlacementPreview()
        {
            if (_previewVisuals == null) return;
            // The preview is also hidden during a scene transition, even with a kind selected.
            if (!_selectedKind.HasValue || Scene.SceneTransitionManager.IsTransitionActive)
            {
                _previewVisuals.Hide();
                return;
            }

            InfluencerKind kind = _selectedKind.Value;
            if (!IsPlacementAllowed(kind) || Camera == null || Mouse.current == null)
            {
                _previewVisuals.Hide();
                return;
            }

            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                _previewVisuals.Hide();
                return;
            }

            // Fails only when there is no valid ground point or no placement data; an overlapping
            // spot still shows, marked invalid.
            if (!TryEvaluatePlacementPreview(kind, out PlacementPreviewData preview))
            {
                _previewVisuals.Hide();
                return;
            }

            _previewVisuals.Show(preview);
        }

        private quaternion GetPlacementRotation(InfluencerKind kind)
        {
            // Non-slide kinds get a random yaw between 0 and 2π on each click, while their preview
            // uses identity, so the final facing is not previewed.
            if (kind != InfluencerKind.Slide)
                return quaternion.RotateY(UnityEngine.Random.value * Mathf.PI * 2f);

            // Slides use the same override-or-camera yaw as GetPreviewRotation, so the placed
            // slide matches its preview.
            float yawDegrees = _slideYawOverrideDegrees ?? ComputeCameraYawDegrees();
            return quaternion.RotateY(math.radians(yawDegrees));
        }

        private quaternion GetPreviewRotation(InfluencerKind kind)
        {
            if (kind != InfluencerKind.Slide)
                return quaternion.identity;

            float yawDegrees = _slideYawOverrideDegrees ?? ComputeCameraYawDegrees();
            return quaternion.RotateY(math.radians(yawDegrees));
        }

        private float ComputeCameraYawDegrees()
        {
            if (Camera == null) return 0f;
            Vector3 forward = Camera.transform.forward;
            forward.y = 0f;
            // A camera looking almost straight down has a near-zero flattened forward and falls
            // back to yaw 0.
            if (forward.sqrMagnitude < 0.0001f) return 0f;
            forward.Normalize();
            // Atan2(x, z) gives 0 for +Z and 90 for +X, in the range -180 to 180 degrees.
            return Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
        }

        private static float NormalizeYawDegrees(float yawDegrees)
        {
            // C# % keeps the sign of the dividend, so -25 % 360 is -25 and adding 360 gives 335;
            // 725 becomes 5.
            yawDegrees %= 360f;
            if (yawDegrees < 0f) yawDegrees += 360f;
            return yawDegrees;
        }

        private bool TryQueuePlacementRequest(InfluencerKind kind, float3 position, quaternion rotation)
        {
            // Data is re-resolved from the world on every click rather than cached, so a changed
            // singleton or prefab is picked up.
            if (!TryResolvePlacementData(kind, out EntityManager em, out Entity singleton, out PlacementPrefabs prefabs, out _, out PlacementFootprint candidateFootprint)) return false;

            var candidateTransform = LocalTransform.FromPositionRotationScale(position, rotation, 1f);
            // The candidate is checked against both live entities and pending requests, so two
            // quick clicks on the same spot cannot both be queued.
            if (HasOverlapWithAnyPlacement(em, singleton, prefabs, candidateFootprint, candidateTransform)) return false;

            // Waits for jobs that use PlacementRequest before the main thread appends to the
            // buffer.
            em.CompleteDependencyBeforeRW<PlacementRequest>();
            DynamicBuffer<PlacementRequest> requests = em.GetBuffer<PlacementRequest>(singleton);
            requests.Add(new PlacementRequest { Kind = kind, Position = position, Rotation = rotation });
            // The limit drops only after the Add succeeds, so rejected clicks cost nothing.
            switch (kind)
            {
                case InfluencerKind.Attractor: AttractorLimit--; break;
                case InfluencerKind.Repulsor:  RepulsorLimit--;  break;
                case InfluencerKind.Slide:     SlideLimit--;     break;
            }
            return true;
        }

        private bool TryEvaluatePlacementPreview(InfluencerKind kind, out PlacementPreviewData preview)
        {
            // Assigned up front because every early return must still set the out parameter.
            preview = default;
            if (!TryProjectMouseToGround(out float3 worldPos)) return false;
            if (!TryResolvePlacementData(kind, out EntityManager em, out Entity singleton, out PlacementPrefabs prefabs, out Entity prefab, out PlacementFootprint footprint)) return false;

            quaternion rotation = GetPreviewRotation(kind);
            var candidateTransform = LocalTransform.FromPositionRotationScale(worldPos, rotation, 1f);
            preview = new PlacementPreviewData
            {
                Kind = kind,
                Position = new Vector3(worldPos.x, worldPos.y, worldPos.z),
                Rotation = new Quaternion(rotation.value.x, rotation.value.y, rotation.value.z, rotation.value.w),
                Footprint = footprint,
                EffectRadius = ResolvePreviewEffectRadius(em, prefab, kind),
                IsValid = !HasOverlapWithAnyPlacement(em, singleton, prefabs, footprint, candidateTransform),
            };
            return true;
        }

        private static bool TryGetPlacementPrefabs(
            EntityManager em,
            out Entity singleton,
            out PlacementPrefabs prefabs
        )
        {
            // Completes pending writes to PlacementPrefabs before the singleton is read on the
            // main thread.
            em.CompleteDependencyBeforeRO<PlacementPrefabs>();
            using var query = em.CreateEntityQuery(ComponentType.ReadOnly<PlacementPrefabs>());
            if (query.IsEmptyIgnoreFilter)
            {
                // Logged on every failed call; during the preview this happens once per frame.
                Debug.LogWarning("[PlacementInputBridge] No PlacementPrefabs singleton found - did you add PlacementPrefabsAuthoring to a SubScene?");
                singleton = Entity.Null;
                prefabs = default;
                return false;
            }

            singleton = query.GetSingletonEntity();
            prefabs = em.GetComponentData<PlacementPrefabs>(singleton);
            return true;
        }

        private static bool TryResolvePlacementData(
            InfluencerKind kind,
            out EntityManager em,
            out Entity singleton,
            out PlacementPrefabs prefabs,
            out Entity prefab,
            out PlacementFootprint footprint
        )
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                // Each failure path assigns all outputs, because out parameters must be set before
                // returning.
                em = default;
                singleton = Entity.Null;
                prefabs = default;
                prefab = Entity.Null;
                footprint = default;
                return false;
            }

            em = world.EntityManager;
            if (!TryGetPlacementPrefabs(em, out singleton, out prefabs))
            {
                prefab = Entity.Null;
                footprint = default;
                return false;
            }

            prefab = SelectPrefab(prefabs, kind);
            // A kind with no prefab in the singleton cannot be placed or previewed.
            if (prefab == Entity.Null)
            {
                footprint = default;
                return false;
            }

            // Completes jobs touching every component type the footprint resolver and the overlap
            // checks read next, so those main-thread reads see finished data.
            em.CompleteDependencyBeforeRO<PlacementFootprint>();
            em.CompleteDependencyBeforeRO<Attractor>();
            em.CompleteDependencyBeforeRO<Repulsor>();
            em.CompleteDependencyBeforeRO<Slide>();
            em.CompleteDependencyBeforeRO<LocalTransform>();
            em.CompleteDependencyBeforeRO<PlacementRequest>();
            return PlacementFootprintResolver.TryResolve(em, prefab, out footprint);
        }

        private static bool HasOverlapWithAnyPlacement(
            EntityManager em,
            Entity singleton,
            PlacementPrefabs prefabs,
            PlacementFootprint candidateFootprint,
            LocalTransform candidateTransform
        )
        {
            // Live entities are checked first, then requests the spawner has not yet consumed.
            if (HasOverlapWithExistingPlacements(em, candidateFootprint, candidateTransform)) return true;

            var requests = em.GetBuffer<PlacementRequest>(singleton);
            return HasOverlapWithPendingRequests(em, prefabs, requests, candidateFootprint, candidateTransform);
        }

        private static float ResolvePreviewEffectRadius(EntityManager em, Entity prefab, InfluencerKind kind)
        {
            switch (kind)
            {
                case InfluencerKind.Attractor:
                    if (em.HasComponent<Attractor>(prefab))
                        return em.GetComponentData<Attractor>(prefab).Radius;
                    break;
                case InfluencerKind.Repulsor:
                    if (em.HasComponent<Repulsor>(prefab))
                        return em.GetComponentData<Repulsor>(prefab).Radius;
                    break;
            }
            // Slides, and kinds whose prefab lacks the matching component, report no effect
            // radius.
            return 0f;
        }

        private bool IsPlacementAllowed(InfluencerKind kind)
        {
            // The validator can only narrow what the limits allow; kinds outside the three listed
            // pass the limit check.
            if (_placementValidator != null && !_placementValidator(kind)) return false;

            return kind switch
            {
                InfluencerKind.Attractor => AttractorLimit > 0,
                InfluencerKind.Repulsor => RepulsorLimit > 0,
                InfluencerKind.Slide => SlideLimit > 0,
                _ => true
            };
        }

        private bool TryProjectToTerrainSurface(Vector3 projectedPoint, out float3 worldPos)
        {
            EnsureTerrainSurfaceCache();

            // bestHeight starts at negative infinity, so the first containing polygon always wins
            // the first comparison.
            bool hasBestHit = false;
            float bestHeight = float.NegativeInfinity;
            var point = new Vector2(projectedPoint.x, projectedPoint.z);
            bool hitObstacleSurface = false;

            for (int index = 0; index < _terrainSurfaces.Length; index++)
            {
                ref readonly TerrainSurface surface = ref _terrainSurfaces[index];
                if (!ContainsPoint(surface.Points, point)) continue;
                // With <=, a later polygon at an equal height does not replace an earlier one, so
                // the first one found keeps the tie.
                if (surface.Height <= bestHeight) continue;

                hasBestHit = true;
                bestHeight = surface.Height;
                hitObstacleSurface = surface.IsObstacle;
            }

            // Only the highest polygon counts: if it is an obstacle, the point is rejected even
            // when a walkable surface lies beneath it.
            if (!hasBestHit || hitObstacleSurface)
            {
                worldPos = default;
                return false;
            }

            worldPos = new float3(projectedPoint.x, bestHeight, projectedPoint.z);
            return true;
        }

        private void EnsureTerrainSurfaceCache()
        {
            // An empty cache counts as missing, so a scene without terrain searches again on every
            // projection.
            if (_terrainSurfaces != null && _terrainSurfaces.Length > 0) return;
            RebuildTerrainSurfaceCache();
        }

        private void RebuildTerrainSurfaceCache()
        {
            // Only active terrain objects are collected.
            ProjSun.ECS.Authoring.Terrain[] terrains = FindObjectsByType<ProjSun.ECS.Authoring.Terrain>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            if (terrains == null || terrains.Length == 0)
            {
                _terrainSurfaces = Array.Empty<TerrainSurface>();
                return;
            }

            var workingSurfaces = new TerrainSurface[terrains.Length];
            int count = 0;

            for (int terrainIndex = 0; terrainIndex < terrains.Length; terrainIndex++)
            {
                ProjSun.ECS.Authoring.Terrain terrain = terrains[terrainIndex];
                // Polygons with fewer than three points cannot enclose anything and are skipped.
                if (terrain == null || terrain.Points == null || terrain.Points.Length < 3) continue;

                var projectedPoints = new Vector2[terrain.Points.Length];
                for (int pointIndex = 0; pointIndex < terrain.Points.Length; pointIndex++)
                {
                    // Each Vector2 point is local x and z; it is placed at local y 0, moved to
                    // world space, and flattened back to world XZ.
                    Vector3 worldPoint = terrain.transform.TransformPoint(new Vector3(terrain.Points[pointIndex].x, 0f, terrain.Points[pointIndex].y));
                    projectedPoints[pointIndex] = new Vector2(worldPoint.x, worldPoint.z);
                }

                workingSurfaces[count++] = new TerrainSurface
                {
                    Points = projectedPoints,
                    Height = terrain.transform.TransformPoint(new Vector3(0f, terrain.HeightOffset, 0f)).y,
                    IsObstacle = terrain.IsObstacle,
                };
            }

            // When nothing was skipped, the working array is used as is; otherwise it is trimmed
            // to the filled count.
            if (count == workingSurfaces.Length)
            {
                _terrainSurfaces = workingSurfaces;
                return;
            }

            _terrainSurfaces = new TerrainSurface[count];
            Array.Copy(workingSurfaces, _terrainSurfaces, count);
        }

        /// <summary>
        /// Even-odd test: a ray from the point toward +x toggles inside at each edge it crosses.
        /// For the square (0,0),(1,0),(1,1),(0,1) and point (0.5,0.5), only the edges at x=0 and
        /// x=1 cross; only x=1 lies right of the point, so there is one toggle and the point is
        /// inside.
        /// </summary>
        private static bool ContainsPoint(Vector2[] polygon, Vector2 point)
        {
            bool inside = false;
            int count = polygon.Length;
            for (int index = 0, previousIndex = count - 1; index < count; previousIndex = index++)
            {
                Vector2 current = polygon[index];
                Vector2 previous = polygon[previousIndex];
                // The strict > comparison on both ends counts a shared vertex once and guarantees
                // the divisor below is nonzero.
                bool crossesHorizontalLine = (current.y > point.y) != (previous.y > point.y);
                if (!crossesHorizontalLine) continue;

                float edgeIntersectionX = (previous.x - current.x) * (point.y - current.y) / (previous.y - current.y) + current.x;
                if (point.x < edgeIntersectionX)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        private static bool HasOverlapWithExistingPlacements(EntityManager em, PlacementFootprint candidateFootprint, LocalTransform candidateTransform)
        {
            // Blockers are enabled, non-prefab entities with a transform that carry a footprint or
            // any influencer component.
            using var blockers = em.CreateEntityQuery(new EntityQueryDesc
            {
                All = new[] { ComponentType.ReadOnly<LocalTransform>() },
                Any = new[]
                {
                    ComponentType.ReadOnly<PlacementFootprint>(),
                    ComponentType.ReadOnly<Attractor>(),
                    ComponentType.ReadOnly<Repulsor>(),
                    ComponentType.ReadOnly<Slide>(),
                },
                None = new[] { ComponentType.ReadOnly<Prefab>(), ComponentType.ReadOnly<Disabled>() },
            });
            if (blockers.IsEmptyIgnoreFilter) return false;

            using var entities = blockers.ToEntityArray(Allocator.Temp);
            // Both arrays come from the same query, so index i in one matches index i in the
            // other.
            using var transforms = blockers.ToComponentDataArray<LocalTransform>(Allocator.Temp);
            for (int index = 0; index < entities.Length; index++)
            {
                // An entity whose footprint cannot be resolved never blocks placement.
                if (!PlacementFootprintResolver.TryResolve(em, entities[index], out PlacementFootprint existingFootprint)) continue;
                if (PlacementOverlapUtility.Overlaps(candidateFootprint, candidateTransform, existingFootprint, transforms[index])) return true;
            }

            return false;
        }

        // GetBuffer does not imply completion of another system's pending writes, so overlap checks
        // have to synchronize against the same component type before reading the buffer directly.
        private static bool HasOverlapWithPendingRequests(
            EntityManager em,
            PlacementPrefabs prefabs,
            DynamicBuffer<PlacementRequest> requests,
            PlacementFootprint candidateFootprint,
            LocalTransform candidateTransform
        )
        {
            for (int requestIndex = 0; requestIndex < requests.Length; requestIndex++)
            {
                // A pending request's footprint comes from its kind's prefab, posed at scale 1
                // like the candidate.
                Entity prefab = SelectPrefab(prefabs, requests[requestIndex].Kind);
                if (prefab == Entity.Null) continue;
                if (!PlacementFootprintResolver.TryResolve(em, prefab, out PlacementFootprint pendingFootprint)) continue;

                var pendingTransform = LocalTransform.FromPositionRotationScale(requests[requestIndex].Position, requests[requestIndex].Rotation, 1f);
                if (PlacementOverlapUtility.Overlaps(candidateFootprint, candidateTransform, pendingFootprint, pendingTransform)) return true;
            }

            return false;
        }

        private static Entity SelectPrefab(in PlacementPrefabs prefabs, InfluencerKind kind) => kind switch
        {
            InfluencerKind.Attractor => prefabs.AttractorPrefab,
            InfluencerKind.Repulsor  => prefabs.RepulsorPrefab,
            InfluencerKind.Slide     => prefabs.SlidePrefab,
            _ => Entity.Null,
        };

        private struct TerrainSurface
        {
            /// <summary>
            /// Polygon corners in world XZ; Height is the world y that placements are snapped to;
            /// IsObstacle makes the surface reject placements.
            /// </summary>
            public Vector2[] Points;
            public float Height;
            public bool IsObstacle;
        }
    }
}
