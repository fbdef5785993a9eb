// The host's part: the loader stand-in loads the plug-in, the game stand-in starts a run, and each
// line of standard input is played as frames (see README.md), with one status line after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using BepInEx.Bootstrap;
using ShoulderCam;
using UnityEngine;

// LoadPlugins adds each plug-in class of the assembly to one kept game object and runs its Awake;
// the first one returned is kept so it can be destroyed once input ends.
BaseUnityPlugin plugin = Chainloader.LoadPlugins(typeof(ShoulderCamPlugin).Assembly)[0];
GameHandler.StartRun();
string line;
// Reading stops at the end of input. A line such as "w space mouse=5,0 *30" holds W and Space and
// moves the mouse by (5, 0) in each of its 30 frames.
while ((line = Console.ReadLine()) != null)
{
    List<KeyCode> keys = new();
    Vector2 mouse = Vector2.zero;
    int frames = 1;
    foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        // A token like "*30" sets the frame count, and a count that is not a number makes
        // int.Parse throw.
        if (token.StartsWith('*')) frames = int.Parse(token.Substring(1));
        else if (token.StartsWith("mouse="))
        {
            string[] delta = token.Substring(6).Split(',');
            mouse = new Vector2(float.Parse(delta[0], CultureInfo.InvariantCulture), float.Parse(delta[1], CultureInfo.InvariantCulture));
        }
        else keys.Add(Enum.Parse<KeyCode>(token, true));
    }
    // The same keys are held in every frame of the line. A key therefore counts as newly pressed
    // only in the line's first frame, and only if it was not held at the end of the previous line.
    for (int i = 0; i < frames; i++) Engine.Step(keys, mouse);
    Console.WriteLine(Status());
}
UnityEngine.Object.Destroy(plugin);

static string Status()
{
    Transform camera = MainCamera.instance.transform;
    Character local = Character.localCharacter;
    return "camera " + Format(camera.position) + " forward " + Format(camera.forward)
        + " fov " + MainCamera.instance.cam.fieldOfView.ToString("F1", CultureInfo.InvariantCulture)
        + " | body " + (local.refs.hideTheBody.body.enabled ? "shown" : "hidden")
        + " | item " + (local.GetComponent<Interaction>().currentHovered != null ? "reached" : "not reached")
        + " | wall climb " + (local.GetComponent<CharacterClimbing>().isClimbing ? "started" : "not started")
        + " | spike " + (local.GetComponent<CharacterItems>().canPlaceSpike ? "can be placed" : "can't be placed")
        + " | construct " + (local.GetComponentsInChildren<Constructable>(true)[0].valid ? "valid" : "not valid");
}

static string Format(Vector3 v)
{
    return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.x, v.y, v.z);
}
