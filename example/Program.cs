// The host's part for a short run of each game part: builds one small scene as a saved scene holds
// it, boots the stand-in engine and plays a few seconds of scripted keyboard and mouse input.
using System;
using UnityEngine;
using UniHumanoid;
using UniVRM10;
using VrmCharacterEditor;

static class Program
{
    /// <summary>
    /// Returns 0 after running the chosen part. If the first argument is neither "vrm" nor "jam",
    /// it prints usage and returns 2; with no argument, part is "" and takes that branch.
    /// </summary>
    static int Main(string[] args)
    {
        string part = args.Length > 0 ? args[0] : "";
        // With this off, Debug messages still reach Application.logMessageReceived but are not
        // written to the console, so only the Console.WriteLine reports appear.
        Host.LogToConsole = false;
        if (part == "vrm") Vrm();
        else if (part == "jam") Jam();
        else { Console.Error.WriteLine("usage: dotnet run --project example -- vrm|jam"); return 2; }
        return 0;
    }

    static void Vrm()
    {
        // The scene's build lambda sets this when it runs, which happens inside Host.Boot as the
        // first registered scene loads; until then it is null.
        VrmDemoController avatar = null;
        Host.RegisterScene("Avatar", () =>
        {
            var root = new GameObject("Avatar");
            root.AddComponent<Humanoid>();
            Transform hips = Bone("Hips", root.transform, new Vector3(0f, 1f, 0f));
            // Offsets are local, so with the root at the origin Spine sits at y 1.1, Chest at 1.3
            // and Head at 1.7.
            Transform chest = Bone("Chest", Bone("Spine", hips, new Vector3(0f, 0.1f, 0f)), new Vector3(0f, 0.2f, 0f));
            Bone("Head", chest, new Vector3(0f, 0.4f, 0f));
            // Left gets x = -0.1 and Right 0.1: upper legs sit 0.1 m to each side of Hips, upper
            // arms 0.2 m out and 0.3 m up from Chest. Names such as "LeftUpperLeg" spell
            // HumanBodyBones members, which Humanoid.GetBoneTransform matches by name.
            foreach (string side in new[] { "Left", "Right" })
            {
                float x = side == "Left" ? -0.1f : 0.1f;
                Bone(side + "LowerLeg", Bone(side + "UpperLeg", hips, new Vector3(x, 0f, 0f)), new Vector3(0f, -0.45f, 0f));
                Bone(side + "LowerArm", Bone(side + "UpperArm", chest, new Vector3(x * 2f, 0.3f, 0f)), new Vector3(x * 2f, 0f, 0f));
            }
            root.AddComponent<Vrm10Instance>();
            avatar = root.AddComponent<VrmDemoController>();
            root.AddComponent<VrmMotionPhysics>();

            // The MainCamera tag lets Camera.main in Print find this camera.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0f, 1.5f, -3f);
            cam.AddComponent<Camera>();
            cam.AddComponent<VrmFollowCamera>().target = root.transform;
        });
        Host.Boot();

        // Hold takes effect from the next frame; Play(1.5f) at the default 1/60 s step runs
        // ceil(90 - 0.0001) = 90 frames.
        Host.Hold(KeyCode.W);
        Host.Play(1.5f);
        Print(avatar, "walking");
        Host.Hold(KeyCode.LeftShift);
        Host.Hold(KeyCode.D);
        Host.Play(1.5f);
        Print(avatar, "running right-forward");
        Host.Release(KeyCode.W);
        Host.Release(KeyCode.D);
        Host.Release(KeyCode.LeftShift);
        Host.Play(1f);
        Print(avatar, "stopped");
    }

    static void Print(VrmDemoController avatar, string what)
    {
        Transform t = avatar.transform;
        // The model level is keyed by the root Transform; a root that was never handed one reads
        // back as default, so the force then prints as zero.
        Vector3 force = avatar.GetComponent<Vrm10Instance>().Runtime.SpringBone.GetModelLevel(t).ExternalForce;
        Console.WriteLine($"{what}: avatar at {t.position}, facing {t.eulerAngles.y:F1}°, {avatar.CurrentSpeed:F2} m/s; " +
                          $"camera at {Camera.main.transform.position}; spring force {force}");
    }

    /// <summary>
    /// Returns the new Transform so calls can nest, as Chest is made under the Spine returned by
    /// the inner call.
    /// </summary>
    static Transform Bone(string name, Transform parent, Vector3 localPosition)
    {
        var bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        bone.localPosition = localPosition;
        return bone;
    }

    static void Jam()
    {
        VoltageSwitch drive = null;
        TMPro.TextMeshProUGUI prompt = null;
        Host.RegisterScene("Switchboard", () =>
        {
            // A 1 m thick box centred at y -0.5 puts the walkable top at y 0.
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(50f, 1f, 50f);

            var sw = new GameObject("DriveSwitch").AddComponent<BoxCollider>();
            // At 1.6 m the switch is level with the eye set below, and (2.5, 2.5) lies 45° to the
            // right of +z from the origin.
            sw.transform.position = new Vector3(2.5f, 1.6f, 2.5f);
            sw.size = new Vector3(0.4f, 0.4f, 0.2f);
            drive = sw.gameObject.AddComponent<VoltageSwitch>();
            drive.displayName = "Привод";

            var player = new GameObject("Player");
            // This is added before FPSController, so its
            // [RequireComponent(typeof(CharacterController))] finds this controller and adds no
            // second one.
            player.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            var eye = new GameObject("PlayerCamera") { tag = "MainCamera" };
            eye.transform.SetParent(player.transform, false);
            eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            eye.AddComponent<Camera>();
            // Assigned after AddComponent but before Awake reads it, since objects wake only after
            // the build lambda returns.
            var fps = player.AddComponent<FPSController>();
            fps.cameraTransform = eye.transform;
            // Passing RectTransform replaces the plain Transform before the text component is
            // added.
            prompt = new GameObject("Prompt", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
            fps.promptText = prompt;
        });
        Host.Boot();

        // One frame runs first so that FPSController.Start has locked the cursor; Look reads the
        // mouse axes only while the cursor is locked.
        Host.Frame();
        // 22.5 × mouseSensitivity 2 gives the 45° of yaw.
        Host.Look(22.5f, 0f);                          // the mouse turns the player 45° to the right
        Host.Hold(KeyCode.W);
        // 0.6 s is 36 frames; at walkSpeed 3 m/s that is at most 1.8 m, so the switch, about 3.5 m
        // away at the start, ends up within the 3 m interact ray.
        Host.Play(0.6f);
        Host.Release(KeyCode.W);
        // One more frame lets the release take effect and updates the prompt from where the player
        // stands.
        Host.Frame();
        Console.WriteLine($"player turned to {Camera.main.transform.eulerAngles.y:F0}° and walked to {Camera.main.transform.position}; prompt: \"{prompt.text}\"");
        Console.WriteLine($"switch before: {drive.Voltage} V");
        // Press holds E for the next frame only, so Interact sees a single key-down; Play(0.1f)
        // runs 6 frames.
        Host.Press(KeyCode.E);
        Host.Play(0.1f);
        Console.WriteLine($"after E: {drive.Voltage} V; prompt: \"{prompt.text}\"");
    }
}
