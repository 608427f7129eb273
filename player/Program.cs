using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The host's part of the start: points the Unity stand-in at the Resources folder copied beside the program and at
/// a data folder, builds what the entry scene holds and runs the frame loop until Application.Quit or --frames N.
/// </summary>
public static partial class Program
{
    public static int Main(string[] args)
    {
        int frames = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length && int.TryParse(args[i + 1], out frames) && frames >= 0)
            {
                i++;
                continue;
            }
            Console.Error.WriteLine("usage: Player [--frames N]");
            return 2;
        }

        Host.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        Host.DataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        Directory.CreateDirectory(Host.DataFolder);

        Console.WriteLine("[Player] resources: " + Host.ResourcesFolder + "; data: " + Host.DataFolder);
        BuildScene();
        Host.Run(frames);
        Console.WriteLine("[Player] stopped after " + Time.frameCount + " frames" + (Host.QuitRequested ? " (Application.Quit)" : ""));
        return 0;
    }

    /// <summary>
    /// The entry scene: the game camera with its controls and cameras, GUIBehaviour with its form list, the land's grid
    /// overlay, the debug panel's swipe, and App with AtlasManager beside it. Each object is filled in while inactive, as a scene file sets serialized values before
    /// Awake, then they are activated in that order. The GUI camera (PureCamera) needs no serialized value: its
    /// singleton makes it on first use.
    /// </summary>
    public static void BuildScene()
    {
        RegisterPrefabComponents();

        GameObject gameCamera = Inactive("GameCamera");
        GameCamera cameras = gameCamera.AddComponent<GameCamera>();
        CameraViewControl view = gameCamera.GetComponent<CameraViewControl>();
        view.mainCamera = ChildCamera(gameCamera, "MainCamera");
        cameras.SecondCamera = ChildCamera(gameCamera, "SecondCamera");
        cameras.FlyingObjectsLayerCamera = ChildCamera(gameCamera, "FlyingObjectsLayerCamera");
        cameras.EnvironmentBackgroundLayerCamera = ChildCamera(gameCamera, "EnvironmentBackgroundLayerCamera");
        cameras.OverlappingEffectsLayerCamera = ChildCamera(gameCamera, "OverlappingEffectsLayerCamera");
        view.m_backgroundSceneCamera = cameras.EnvironmentBackgroundLayerCamera;
        // Besides this array the view always uses the main and the background camera.
        view.m_addititionalCameraArray = new Camera[]
        {
            cameras.SecondCamera, cameras.FlyingObjectsLayerCamera, cameras.OverlappingEffectsLayerCamera
        };
        // The near and far height positions (the example in GameCamera's comment).
        gameCamera.GetComponent<CameraHeightControl>().positions = new Vector3[] { new Vector3(0, 10, 0), new Vector3(0, 30, -20) };

        GameObject gui = Inactive("GUIBehaviour");
        // The form list: the loading form that GUIBehaviour itself shows, made while loading; any other form is made
        // the first time it is asked for.
        gui.AddComponent<GUIBehaviour>().baseForms = new List<GUIBehaviour.GUIForm>
        {
            new GUIBehaviour.GUIForm { Name = "FormLoading", InitialzeOnLoading = true }
        };

        // The land's grid overlay, which the builder fades in and out (SceneRenderMgr finds it by name).
        GameObject grid = Inactive("Land_GridInear");
        grid.AddComponent<MeshRenderer>();
        SceneChessViewController chess = grid.AddComponent<SceneChessViewController>();
        chess.ChessSampleBrightFadeInCurve = Curve(0.5f, 1);
        chess.ChessSampleBrightFadeOutCurve = Curve(0.5f, 0);

        // The debug panel's edge swipe, which a link with the dip flag turns on, in this scene.
        GameObject debug = Inactive("DebugInfo");
        debug.AddComponent<DebugInfoInitializer>();
        debug.AddComponent<DebugInfo>().EnableInScene = Application.loadedLevelName;

        GameObject app = Inactive("App");
        app.AddComponent<AtlasManager>();
        app.AddComponent<App>();

        gameCamera.SetActive(true);
        gui.SetActive(true);
        grid.SetActive(true);
        debug.SetActive(true);
        app.SetActive(true);
    }

    static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static Camera ChildCamera(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<Camera>();
    }
}
