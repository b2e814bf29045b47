/*
 * Builds a new scene in the shared EngineLoop: a tagged player with a collider and controller, a
 * World object whose CreateWorld gets the player, a block template and sounds, and two trigger
 * doors. Frame and Wait drive the loop in fixed 1/60-second steps, and Blocks reads back the
 * objects tagged "Block". The array leaves holds the first door's leaves at 0 and 1 and the second
 * door's at 2 and 3.
 */
using System;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;

// The scene that Unity's editor would hold, built in code: the player, the world and two doors.
public class ExampleScene
{
    private const float FrameTime = 1 / 60f;
    private const int DoorLayer = 8;

    public readonly Transform player;
    public readonly FirstPersonController_GravityCanChange controller;
    public readonly CreateWorld world;
    public readonly Transform[] leaves = new Transform[4];

    public ExampleScene()
    {
        // This must run before any GameObject is made, because each GameObject adds itself to
        // EngineLoop.objects; otherwise objects, time and gravity from an earlier scene would
        // remain.
        EngineLoop.Clear();
        GameObject playerObject = new GameObject("Player") { tag = "Player" };
        player = playerObject.transform;
        player.position = new Vector3(5, 10, 5);
        playerObject.AddComponent<Collider>().size = new Vector3(1, 2, 1);
        playerObject.AddComponent<AudioSource>();
        controller = playerObject.AddComponent<FirstPersonController_GravityCanChange>();

        GameObject block = new GameObject("BuildingBlock") { tag = "Block" };
        // The block to copy is an asset, not a part of the scene.
        EngineLoop.objects.Remove(block);

        GameObject worldObject = new GameObject("World");
        world = worldObject.AddComponent<CreateWorld>();
        world.player = player;
        world.BuildingBlock = block.transform;
        world.NumberOfSides = 3;
        world.elementScale = 10;
        world.turningCurve = AnimationCurve.Linear(0, 0, 1, 1);
        world.audioSourceTech = worldObject.AddComponent<AudioSource>();
        world.Swoosh = new AudioClip { name = "Swoosh" };
        world.GravityLost = new AudioClip { name = "GravityLost" };
        world.GravityOn = new AudioClip { name = "GravityOn" };

        // Beside the world, six units apart and facing each other.
        Door(new Vector3(45, 0, -25), Quaternion.identity, 0);
        Door(new Vector3(45, 0, -19), Quaternion.Euler(new Vector3(0, 180, 0)), 2);
    }

    /// <summary>
    /// RunFrame replaces the pressed keys every frame, so a key given here counts for this one
    /// frame only.
    /// </summary>
    public void Frame(params KeyCode[] keys) => EngineLoop.RunFrame(FrameTime, keys);

    public void Wait(float seconds)
    {
        // Seconds are rounded to whole frames, so Wait(1) runs 60 frames and Wait(5.5f) runs 330.
        for (int frames = (int)Math.Round(seconds / FrameTime); frames > 0; frames--)
        {
            Frame();
        }
    }

    public GameObject[] Blocks() => EngineLoop.objects.FindAll(g => g.tag == "Block").ToArray();

    /// <summary>
    /// The leaf argument must be 0 or 2, because this door's leaves fill leaves[leaf] and
    /// leaves[leaf + 1].
    /// </summary>
    private void Door(Vector3 position, Quaternion rotation, int leaf)
    {
        GameObject door = new GameObject("Door") { tag = "Door", layer = DoorLayer };
        door.transform.position = position;
        door.transform.rotation = rotation;
        Collider trigger = door.AddComponent<Collider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(4, 3, 4);
        door.AddComponent<AudioSource>();
        DoorScript script = door.AddComponent<DoorScript>();
        // Seen from in front, the door's left is its +x.
        script.LeftDoor = leaves[leaf] = Child(door, new Vector3(1, 0, 0));
        script.RightDoor = leaves[leaf + 1] = Child(door, new Vector3(-1, 0, 0));
        script.RayCastSource = Child(door, new Vector3(0, 1, 0));
        script.mask = 1 << DoorLayer;
    }

    /// <summary>
    /// The local position follows the parent's rotation, so on the door turned 180 degrees the part
    /// at (1, 0, 0) lands at (44, 0, -19).
    /// </summary>
    private static Transform Child(GameObject parent, Vector3 localPosition)
    {
        Transform child = new GameObject("Part").transform;
        child.parent = parent.transform;
        child.localPosition = localPosition;
        return child;
    }
}
