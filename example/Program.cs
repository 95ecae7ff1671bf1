// The host's part of the game (Unity would do this from its scene assets): the build settings, each scene laid out
// in code as its asset would be (GameObjects, project components, serialized fields, button listeners), the prefab
// assets, and the stand-in player run on MainMenu with an input script (a file given as argument, or stdin).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DefaultNamespace;
using ProjSun.ECS.Authoring;
using ProjSun.Gameplay;
using ProjSun.Scene;
using ProjSun.UI;
using TMPro;
using UI;
using Unity.Collections;
using Unity.Entities;
using Unity.Scenes;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;
using Terrain = ProjSun.ECS.Authoring.Terrain;

/// <summary>
/// Main creates the four prefab assets before registering any scene, because every level build
/// reads them from the static fields. It then registers one build delegate per scene and runs the
/// input script through Player.
/// </summary>
internal static class Program
{
    /// <summary>
    /// The spawner and goal sit 40 m apart on the z axis. Both lie inside the Land polygon (x
    /// -12..12, z -28..28), and the camera is placed relative to the spawner.
    /// </summary>
    private static readonly Vector3 SpawnerPosition = new Vector3(0f, 0f, -20f);
    private static readonly Vector3 GoalPosition = new Vector3(0f, 0f, 20f);

    private static GameObject _penguin;
    private static GameObject _attractor;
    private static GameObject _repulsor;
    private static GameObject _slide;

    private static void Main(string[] args)
    {
        _penguin = Prefab<PenguinAuthoring>("Penguin");
        _attractor = Prefab<AttractorAuthoring>("Attractor", withRangeVisual: true);
        _repulsor = Prefab<RepulsorAuthoring>("Repulsor", withRangeVisual: true);
        _slide = Prefab<SlideAuthoring>("Slide");

        // Each scene is registered as a lambda, so its level parameters stay bound to it and the
        // delegate builds the whole scene afresh each time it is invoked.
        Player.AddScene("MainMenu", BuildMainMenu);
        Player.AddScene("TutorialLevel", () => BuildLevel(spawnCount: 30, tutorial: true));
        Player.AddScene("Level_1", () => BuildLevel(spawnCount: 1200));
        Player.AddScene("Level_2", () => BuildLevel(spawnCount: 300, legacySpawner: true));
        Player.AddScene("Level_3", () => BuildLevel(spawnCount: 600, bakedInfluencers: true));
        Player.Commands["map"] = _ => PrintMap();

        using TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        Player.Run(script);
    }

    private static void BuildMainMenu()
    {
        var manager = new GameObject("SceneTransitionManager").AddComponent<SceneTransitionManager>();
        GameObject loading = Child(manager.gameObject, "Loading");
        loading.AddComponent<Canvas>();
        Set(manager, "loadingRoot", loading);
        Set(manager, "progressSlider", Child(loading, "Progress").AddComponent<Slider>());
        Set(manager, "progressText", Child(loading, "ProgressText").AddComponent<TextMeshProUGUI>());

        var menu = new GameObject("Menu");
        menu.AddComponent<Canvas>();
        var ui = menu.AddComponent<MainMenuUI>();
        AddButton(menu, "Tutorial", ui.StartTutorial);
        AddButton(menu, "Level1", ui.StartLevelOne);
        AddButton(menu, "Level2", ui.StartLevelTwo);
        AddButton(menu, "Level3", ui.StartLevelThree);
        AddButton(menu, "Quit", ui.QuitGame);
    }

    private static void BuildLevel(int spawnCount, bool tutorial = false, bool legacySpawner = false, bool bakedInfluencers = false)
    {
        // The camera is tagged MainCamera, the tag Unity's Camera.main looks for. With the spawner
        // at z -20, the camera ends at (0, 25, -35), pitched 45 degrees down toward +z.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.SetPositionAndRotation(SpawnerPosition + new Vector3(0f, 25f, -15f), Quaternion.Euler(45f, 0f, 0f));
        camera.AddComponent<Camera>();
        camera.AddComponent<RtsCameraController>();
        new GameObject("Placement").AddComponent<PlacementInputBridge>();

        // Points are (x, z) pairs in the terrain's local space. Land is a 24 by 56 m rectangle at
        // height 0. Rock is a 4 by 8 m obstacle raised by 1, lying inside Land between x 5 and 9.
        AddTerrain("Land", false, 0f, new Vector2(-12f, -28f), new Vector2(12f, -28f), new Vector2(12f, 28f), new Vector2(-12f, 28f));
        AddTerrain("Rock", true, 1f, new Vector2(5f, -4f), new Vector2(9f, -4f), new Vector2(9f, 4f), new Vector2(5f, 4f));

        var subScene = new GameObject("SubScene").AddComponent<SubScene>();
        GameObject spawner = Content(subScene, "Spawner", SpawnerPosition);
        // Only Level_2 uses PenguinSpawnerAuthoring, with a 4 m area. The other levels give
        // GameSpawnerAuthoring just the prefab and a total count.
        if (legacySpawner)
        {
            var authoring = spawner.AddComponent<PenguinSpawnerAuthoring>();
            authoring.PenguinPrefab = _penguin;
            authoring.Count = spawnCount;
            authoring.AreaSize = 4f;
        }
        else
        {
            var authoring = spawner.AddComponent<GameSpawnerAuthoring>();
            authoring.PenguinPrefab = _penguin;
            authoring.TotalCount = spawnCount;
        }

        // A radius of 12 m around (0, 0, 20) reaches from z 8 to z 32, past the Land edge at z 28.
        Content(subScene, "Goal", GoalPosition).AddComponent<LevelTargetAuthoring>().Radius = 12f;
        var prefabs = Content(subScene, "PlacementPrefabs", Vector3.zero).AddComponent<PlacementPrefabsAuthoring>();
        prefabs.AttractorPrefab = _attractor;
        prefabs.RepulsorPrefab = _repulsor;
        prefabs.SlidePrefab = _slide;
        // Level_3 pre-places one of each influencer: a 10 m slide at z -14 just ahead of the
        // spawner, a repulsor of radius 5 at (-9, 0, 4), and an attractor at z 14 with its default
        // settings.
        if (bakedInfluencers)
        {
            Content(subScene, "Slide", new Vector3(0f, 0f, -14f)).AddComponent<SlideAuthoring>().Length = 10f;
            Content(subScene, "Repulsor", new Vector3(-9f, 0f, 4f)).AddComponent<RepulsorAuthoring>().Radius = 5f;
            Content(subScene, "Attractor", new Vector3(0f, 0f, 14f)).AddComponent<AttractorAuthoring>();
        }

        var hud = new GameObject("HUD");
        hud.AddComponent<Canvas>();
        GameObject panel = Child(hud, "ObstaclePanel");
        foreach (string icon in new[] { "Bear", "KillerWhale", "IceSlide" })
        {
            Child(Child(panel, icon, typeof(Image)), "Uses", typeof(TextMeshProUGUI));
        }

        Child(panel, "Reset", typeof(Image));
        panel.AddComponent<ObstaclePanelController>();
        // The chained AddComponent returns the toggle rather than the button, so the button is
        // looked up again by name to bind Toggle to its click.
        AddButton(hud, "FastForward", null).gameObject.AddComponent<FastForwardToggle>();
        Button fastForward = hud.transform.Find("FastForward").GetComponent<Button>();
        fastForward.onClick.AddPersistentListener(fastForward.GetComponent<FastForwardToggle>().Toggle);
        Button back = AddButton(hud, "BackToMenu", null);
        back.onClick.AddPersistentListener(back.gameObject.AddComponent<BackToMenuButton>().GoToMainMenu);
        GameObject stars = Child(hud, "Stars");
        var starsController = stars.AddComponent<StarsController>();
        for (int i = 1; i <= 3; i++)
        {
            Set(starsController, "star" + i, Child(stars, "Star" + i, typeof(Image)).GetComponent<Image>());
        }

        var goalReached = new GameObject("GoalReached");
        goalReached.AddComponent<Canvas>();
        AddButton(goalReached, "NextLevel", null);

        if (tutorial)
        {
            new GameObject("Tutorial").AddComponent<TutorialController>();
            var hintPanel = new GameObject("TutorialHintPanel");
            hintPanel.AddComponent<Canvas>();
            Child(hintPanel, "Hint", typeof(TextMeshProUGUI));
        }
    }

    private static GameObject Prefab<TAuthoring>(string name, bool withRangeVisual = false) where TAuthoring : Component
    {
        GameObject prefab = Player.CreateAsset(name);
        prefab.AddComponent<TAuthoring>();
        if (withRangeVisual)
        {
            Player.CreateAsset("RangeVisual", prefab.transform);
        }

        return prefab;
    }

    // An authoring object of the subscene (baked, not live).
    private static GameObject Content(SubScene subScene, string name, Vector3 position)
    {
        GameObject go = Player.CreateAsset(name);
        go.transform.SetPositionAndRotation(position, Quaternion.identity);
        subScene.SceneContent.Add(go);
        return go;
    }

    private static void AddTerrain(string name, bool isObstacle, float heightOffset, params Vector2[] points)
    {
        var terrain = new GameObject(name).AddComponent<Terrain>();
        terrain.Points = points;
        terrain.IsObstacle = isObstacle;
        terrain.HeightOffset = heightOffset;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name);
        // Passing false keeps the child's local transform as created instead of compensating for
        // the parent's placement. Components are added in the order given, so in AddButton the
        // Image comes before the Button.
        child.transform.SetParent(parent.transform, false);
        foreach (Type component in components)
        {
            child.AddComponent(component);
        }

        return child;
    }

    private static Button AddButton(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Child(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddPersistentListener(onClick);
        }

        return button;
    }

    // A serialized field, as the scene asset sets it.
    private static void Set(object target, string field, object value)
    {
        // GetField does not return private fields declared on a base type. A misspelt name makes
        // GetField return null, and the SetValue call then throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    // Top-down view of the terrain: '~' water, '.' land, '#' obstacle; each placed entity by its name's first letter.
    private static void PrintMap()
    {
        // Each terrain's local (x, z) points are moved to world space through its transform and
        // flattened back to (x, z), so a moved or rotated terrain is drawn where it actually is.
        var pieces = UnityEngine.Object.FindObjectsByType<Terrain>(FindObjectsSortMode.None)
            .Select(terrain => (Points: terrain.Points.Select(p => terrain.transform.TransformPoint(new Vector3(p.x, 0f, p.y))).Select(w => new Vector2(w.x, w.z)).ToArray(), terrain.IsObstacle))
            .ToArray();
        if (pieces.Length == 0)
        {
            Console.Out.WriteLine("[Map] no terrain");
            return;
        }

        // The bounds are the extremes of all terrain points plus 2 m on each side. With the level
        // terrain, x -12..12 and z -28..28 become x -14..14 and z -30..30, which gives 14 columns
        // and 30 rows of 2 m cells.
        Vector2[] all = pieces.SelectMany(piece => piece.Points).ToArray();
        float minX = all.Min(p => p.x) - 2f, maxX = all.Max(p => p.x) + 2f;
        float minZ = all.Min(p => p.y) - 2f, maxZ = all.Max(p => p.y) + 2f;
        const float cell = 2f;
        int columns = (int)Math.Ceiling((maxX - minX) / cell), rows = (int)Math.Ceiling((maxZ - minZ) / cell);
        Console.Out.WriteLine($"[Map] x {minX}..{maxX}, z {maxZ}..{minZ} (top to bottom), {cell} m a cell");
        var grid = new char[rows, columns];
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                // Each cell is tested at its centre, and row 0 is the largest z, so +z is up. An
                // obstacle wins over land, and land wins over water. Cell (0, 0) samples (-13,
                // 29), which is outside Land, so it shows '~'.
                var point = new Vector2(minX + (column + 0.5f) * cell, maxZ - (row + 0.5f) * cell);
                grid[row, column] = pieces.Any(piece => piece.IsObstacle && Inside(piece.Points, point)) ? '#'
                    : pieces.Any(piece => !piece.IsObstacle && Inside(piece.Points, point)) ? '.' : '~';
            }
        }

        // Every entity with a LocalToWorld is drawn, whatever it is. Penguins are written first;
        // OrderBy is stable, so the rest keep their order and overwrite any penguin sharing their
        // cell.
        EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        using EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<LocalToWorld>());
        using NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp);
        foreach (Entity entity in entities.OrderBy(entity => entityManager.GetName(entity) == "Penguin" ? 0 : 1))
        {
            var position = entityManager.GetComponentData<LocalToWorld>(entity).Position;
            // Floor maps a position to its cell: the spawner at (0, -20) lands in column floor(14
            // / 2) = 7 and row floor(50 / 2) = 25.
            int column = (int)Math.Floor((position.x - minX) / cell), row = (int)Math.Floor((maxZ - position.z) / cell);
            string name = entityManager.GetName(entity);
            // Entities outside the drawn area, or with an empty name, are skipped rather than
            // clamped to the edge.
            if (row >= 0 && row < rows && column >= 0 && column < columns && name.Length > 0)
            {
                grid[row, column] = name[0];
            }
        }

        for (int row = 0; row < rows; row++)
        {
            Console.Out.WriteLine("[Map] " + new string(Enumerable.Range(0, columns).Select(column => grid[row, column]).ToArray()));
        }
    }

    private static bool Inside(Vector2[] polygon, Vector2 point)
    {
        // This is even-odd ray casting toward +x. j trails i and starts at the last vertex, so the
        // closing edge is included. Each edge that straddles the point's y and crosses to the
        // right of the point flips the result, so either winding works.
        bool inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            // The straddle test ensures the two y values differ, so the division never divides by
            // zero. An empty polygon skips the loop and gives false.
            if ((polygon[i].y > point.y) != (polygon[j].y > point.y)
                && point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }

        return inside;
    }
}
