/*
 * Builds one ExampleScene and reads commands from standard input until it ends. Each known command
 * moves the player, presses K or F, waits, or prints block poses, and is followed by a status
 * line. An empty or unknown line prints only the usage text.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// Reads one command a line and runs the scene's frames for it, until the input ends.
ExampleScene scene = new ExampleScene();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // The invariant culture reads "1.5" the same in any locale; a missing or non-numeric word
    // throws and ends the program.
    float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
    switch (words.Length == 0 ? "" : words[0])
    {
        case "move":
            scene.player.position = new Vector3(Number(1), Number(2), Number(3));
            scene.Frame();
            break;
        case "k":
        case "f":
            scene.Frame(words[0] == "k" ? KeyCode.K : KeyCode.F);
            break;
        case "wait":
            scene.Wait(Number(1));
            break;
        case "blocks":
            foreach (GameObject block in scene.Blocks())
            {
                Console.WriteLine("block " + block.transform.position + " " + block.transform.rotation.eulerAngles);
            }
            break;
        default:
            Console.WriteLine("commands: move x y z | k | f | wait seconds | blocks");
            continue;
    }
    string doors = string.Join(" ", scene.leaves.Select(l => l.position));
    Console.WriteLine(FormattableString.Invariant(
        $"t={Time.time:F2} player={scene.player.position} gravity={Physics.gravity} ungrounded={scene.controller.externalUngroundingFlag} doors={doors}"));
}
