// Stand-in for the Unity player (the host): build settings, the frame loop (input, initialization systems, Start,
// Update, coroutines, simulation systems, LateUpdate, OnGUI, end of frame) and an input script, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Entities;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        private static List<Action> _nextFrameInput = new List<Action>();
        private static List<Action> _laterInput = new List<Action>();

        // Script commands the host adds (name → handler of the command's arguments).
        public static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>();

        // Adds a scene to the build settings; build lays out its objects (they wake up once all are built).
        public static void AddScene(string name, Action build)
        {
            Engine.BuildScenes.Add(new Engine.BuildScene { Name = name, Build = build });
        }

        // Creates GameObjects as assets (prefabs, subscene content): in no scene, running no messages.
        public static GameObject CreateAsset(string name, Transform parent = null)
        {
            Engine.BuildingAssets = true;
            try
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent, false);
                return go;
            }
            finally
            {
                Engine.BuildingAssets = false;
            }
        }

        // Back to nothing: no objects, no scenes, no world, input released, time at zero (for tests).
        public static void Reset()
        {
            Engine.Reset();
            Engine.BuildScenes.Clear();
            InputHost.Reset();
            _nextFrameInput.Clear();
            _laterInput.Clear();
            World.DisposeDefault();
        }

        // The player's start: the default world, BeforeSceneLoad initializers, the first scene, AfterSceneLoad ones.
        public static void Start()
        {
            InputHost.SetMousePosition(Screen.width / 2f, Screen.height / 2f);
            _ = World.DefaultGameObjectInjectionWorld;
            // Only BeforeSceneLoad and AfterSceneLoad methods run here, while Unity also calls
            // methods marked SubsystemRegistration, AfterAssembliesLoaded and BeforeSplashScreen.
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            Engine.LoadSceneNow(0);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializers(RuntimeInitializeLoadType loadType)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var methods = ProjectAssemblies.Types()
                .SelectMany(type => type.GetMethods(flags))
                .Where(method => method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType)
                .OrderBy(method => method.DeclaringType.FullName, StringComparer.Ordinal);
            foreach (MethodInfo method in methods)
            {
                method.Invoke(null, null);
            }
        }

        public static void Frame()
        {
            Time.Advance();
            InputHost.BeginFrame();
            List<Action> input = _nextFrameInput;
            _nextFrameInput = _laterInput;
            _laterInput = new List<Action>();
            foreach (Action apply in input)
            {
                apply();
            }

            Engine.ProcessSceneLoads();
            World world = World.DefaultGameObjectInjectionWorld;
            world.Initialization.Update();
            // This loop has no FixedUpdate or physics step, unlike Unity's frame.
            Engine.SendStart();
            Engine.SendToStarted("Update");
            Engine.RunCoroutines();
            world.Simulation.Update();
            Engine.SendToStarted("LateUpdate");
            GuiHost.BeginFrame();
            Engine.SendToStarted("OnGUI");
            Engine.FlushDestroyQueue();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !Application.QuitRequested; i++)
            {
                Frame();
            }
        }

        // Runs the script to its end or until the application quits.
        public static void Run(TextReader script)
        {
            Start();
            string line;
            while (!Application.QuitRequested && (line = script.ReadLine()) != null)
            {
                Execute(line);
            }

            if (Application.QuitRequested)
            {
                Engine.SendToActive("OnApplicationQuit");
                Console.Out.WriteLine("[Player] Application.Quit");
            }
        }

        // Input commands take effect in the next frame, in the order given.
        public static void Execute(string line)
        {
            string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            string[] arguments = words.Skip(1).ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "frames":
                    Frames(int.Parse(arguments[0], CultureInfo.InvariantCulture));
                    break;
                case "key":
                    Press(arguments[0]);
                    break;
                case "click":
                    Press(arguments.Length > 0 ? arguments[0] : "left");
                    break;
                case "hold":
                    _nextFrameInput.Add(() => SetButton(arguments[0], true));
                    break;
                case "release":
                    _nextFrameInput.Add(() => SetButton(arguments[0], false));
                    break;
                case "mouse":
                    float x = float.Parse(arguments[0], CultureInfo.InvariantCulture);
                    float y = float.Parse(arguments[1], CultureInfo.InvariantCulture);
                    _nextFrameInput.Add(() => InputHost.SetMousePosition(x, y));
                    break;
                case "scroll":
                    float amount = float.Parse(arguments[0], CultureInfo.InvariantCulture);
                    _nextFrameInput.Add(() => InputHost.AddScroll(amount));
                    break;
                case "button":
                    ClickButton(string.Join(" ", arguments));
                    break;
                case "screen":
                    PrintScreen();
                    break;
                default:
                    if (Commands.TryGetValue(words[0].ToLowerInvariant(), out Action<string[]> command))
                    {
                        command(arguments);
                    }
                    else
                    {
                        Console.Out.WriteLine($"[Player] Unknown command '{words[0]}'");
                    }

                    break;
            }
        }

        private static void Press(string name)
        {
            _nextFrameInput.Add(() => SetButton(name, true));
            _laterInput.Add(() => SetButton(name, false));
        }

        private static void SetButton(string name, bool down)
        {
            if (!InputHost.SetButton(name, down))
            {
                Console.Out.WriteLine($"[Player] Unknown key or button '{name}'");
            }
            else if (down)
            {
                InputHost.FireActions(name);
            }
        }

        // A click on the Button of the active GameObject with that name, as the EventSystem would deliver it.
        private static void ClickButton(string name)
        {
            Button button = Object.FindObjectsByType<Button>(FindObjectsSortMode.None).FirstOrDefault(b => b.name == name && b.isActiveAndEnabled && b.interactable);
            if (button == null)
            {
                Console.Out.WriteLine($"[Player] No active, interactable button '{name}'");
                return;
            }

            button.Press();
        }

        private static void PrintScreen()
        {
            var output = Console.Out;
            output.WriteLine($"[Screen] scene {SceneManagement.SceneManager.GetActiveScene().name}, timeScale {Time.timeScale.ToString(CultureInfo.InvariantCulture)}");
            Camera camera = Camera.main;
            if (camera != null)
            {
                output.WriteLine($"[Screen] camera {camera.transform.position} euler {camera.transform.eulerAngles}");
            }

            foreach (GameObject go in Engine.SceneObjects().Where(go => go.activeInHierarchy))
            {
                foreach (Behaviour component in go.Components.OfType<Behaviour>().Where(component => component.enabled))
                {
                    switch (component)
                    {
                        case TMP_Text text:
                            output.WriteLine($"[Screen] text {go.name}: {text.text?.Replace("\n", " | ")}");
                            break;
                        case Graphic graphic:
                            output.WriteLine($"[Screen] graphic {go.name}: {graphic.color}");
                            break;
                        case Slider slider:
                            output.WriteLine($"[Screen] slider {go.name}: {slider.value.ToString("0.00", CultureInfo.InvariantCulture)}");
                            break;
                        case Button button:
                            output.WriteLine($"[Screen] button {go.name}: {(button.interactable ? "interactable" : "not interactable")}");
                            break;
                    }
                }

                foreach (Renderer renderer in go.Components.OfType<Renderer>().Where(renderer => renderer.enabled && renderer.sharedMaterial != null))
                {
                    if (renderer.sharedMaterial.HasProperty("_Color"))
                    {
                        output.WriteLine($"[Screen] renderer {go.name}: {renderer.sharedMaterial.GetColor("_Color")}");
                    }
                }
            }

            foreach (string label in GuiHost.Labels)
            {
                foreach (string labelLine in label.Split('\n'))
                {
                    output.WriteLine($"[Screen] gui {labelLine}");
                }
            }

            output.Flush();
        }
    }
}
