// Plays Unity's part: loads "Menu", runs 60 frames a second and takes one typed command a line
// (type TEXT, click create|join|quit|home, hold KEY FRAMES, wait FRAMES, look); the end of the input is Quit.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using App.Controller;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

Scenes.Register();
SceneManager.LoadScene("Menu");
// Console.ReadLine blocks, so a background thread feeds this queue and the frame loop keeps
// running while no line has arrived; CompleteAdding marks the end of input.
var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        lines.Add(line);
    }
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

// Each pass takes at most one command and then runs one frame; once input has ended and the queue
// is empty, Application.Quit sets HasQuit and the loop stops.
while (!Host.HasQuit)
{
    if (lines.TryTake(out var line))
    {
        // Splits into at most two parts, so "type my token" gives "type" and "my token", keeping
        // the text whole.
        Run(line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries));
    }
    else if (lines.IsCompleted)
    {
        Application.Quit();
    }
    Frames(1);
}
// After Quit, 30 more frames (about half a second) let behaviours and posted async continuations
// run before the process exits.
Frames(30);

static void Frames(int count)
{
    for (var i = 0; i < count; i++)
    {
        Host.Frame();
        // Sleeping 16 ms gives roughly 60 frames a second, while each frame still reports a fixed
        // deltaTime of 1/60.
        Thread.Sleep(16);
    }
}

static void Run(string[] command)
{
    switch (command.FirstOrDefault())
    {
        case "type":
            var field = Object.FindFirstObjectByType<TMP_InputField>();
            // Characters are added one at a time, so "ab" sets the field to "a" and then "ab", and
            // each change reaches the onValueChanged listeners.
            foreach (var character in command.ElementAtOrDefault(1) ?? "")
            {
                field.text += character;
            }
            break;
        case "click":
            // Matches the game object name without regard to case, so "click create" finds the
            // button named "Create"; with no match nothing is invoked.
            Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
                .FirstOrDefault(button => button.name.Equals(command[1], StringComparison.OrdinalIgnoreCase))?.onClick.Invoke();
            break;
        case "hold":
            // "hold W 30" gives "W" and "30": W counts as pressed for the first frame only and as
            // held for all 30, then it is released.
            var held = command[1].Split(' ');
            var key = Enum.Parse<KeyCode>(held[0]);
            Input.Press(key);
            Frames(int.Parse(held[1]));
            Input.Release(key);
            break;
        case "wait":
            Frames(int.Parse(command[1]));
            break;
        case "look":
            Console.WriteLine($"scene {SceneManager.GetActiveScene().name}");
            foreach (var text in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            {
                Console.WriteLine($"  {text.name}: {text.text}");
            }
            foreach (var transform in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            {
                Console.WriteLine($"  {transform.name} ({transform.position.x:0.##}, {transform.position.y:0.##})");
            }
            break;
        default:
            Console.WriteLine("commands: type TEXT, click create|join|quit|home, hold KEY FRAMES, wait FRAMES, look");
            break;
    }
}
