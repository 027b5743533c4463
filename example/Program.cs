// The start: runs the client's scenes on the engine stand-in, with a console for the screen, mouse and keyboard.
//   dotnet run --project example -- [server-address [port]]   (127.0.0.1 and 8011 when none are given)
// The screen lists every active object, numbered, and is printed again whenever it changes. Commands, a line each:
//   type N text | click N | hover N | leave N | quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    public static void Main(string[] args) {
        // PlayerPrefs keeps its values in this file in the working directory, so they survive from
        // one run to the next.
        PlayerPrefs.path = "playerprefs.json";
        Scenes.Register(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : Const.server_port);
        // Only records index 0; the sign-in scene is built at the end of the first Engine.Frame
        // below.
        SceneManager.LoadScene(0);
        var lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so a background thread feeds the queue while frames keep
        // running; when input ends it queues quit.
        new Thread(() => {
            string line;
            while ((line = System.Console.ReadLine()) != null)
                lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();
        var numbered = new List<GameObject>();
        string shown = null;
        while (true) {
            Engine.Frame();
            // Rebuilt after every frame, so the N of a command refers to the numbering built last.
            string screen = Screen(numbered);
            if (screen != shown)
                System.Console.Write((shown = screen) + "> ");
            // Waits at most 20 ms, so frames keep running about every 20 ms while nothing is
            // typed.
            if (!lines.TryTake(out string command, 20))
                continue;
            if (command.Trim() == "quit")
                Environment.Exit(0);
            Do(command, numbered);
            // Forces a reprint with a fresh prompt after every command, even when nothing changed.
            shown = null;
        }
    }

    private static void Do(string command, List<GameObject> numbered) {
        // At most three parts, so typed text keeps its spaces: "type 2 hello there" gives type, 2
        // and "hello there".
        string[] words = command.Trim().Split(' ', 3);
        // 0, a non-number or a number past the last shown object prints the usage line; an unknown
        // verb with a good N does nothing.
        if (words.Length < 2 || !int.TryParse(words[1], out int n) || n < 1 || n > numbered.Count) {
            System.Console.WriteLine("commands: type N text | click N | hover N | leave N | quit");
            return;
        }
        GameObject go = numbered[n - 1];
        switch (words[0]) {
            case "type":
                Type(go, words.Length > 2 ? words[2] : "");
                break;
            case "click":
                Click(go);
                break;
            case "hover":
                go.SendMessage("OnMouseEnter");
                break;
            case "leave":
                go.SendMessage("OnMouseExit");
                break;
        }
    }

    public static void Type(GameObject go, string text) {
        if (go.GetComponent<TMP_InputField>() is TMP_InputField input)
            input.text = text;
    }

    // A click on a button that is interactable; a toggle flips and fires.
    public static void Click(GameObject go) {
        // The toggle is tested first, so an object carrying both a toggle and a button only flips;
        // a CanvasGroup above it that is not interactable also blocks the click.
        if (go.GetComponent<Toggle>() is Toggle toggle && toggle.IsInteractable())
            toggle.isOn = !toggle.isOn;
        else if (go.GetComponent<Button>() is Button button && button.IsInteractable())
            button.onClick.Invoke();
    }

    private static string Screen(List<GameObject> numbered) {
        // Refilled depth-first in print order, so numbered[n - 1] is the object printed as n.
        numbered.Clear();
        var screen = new StringBuilder("\n");
        foreach (GameObject root in Engine.Roots)
            Show(root, 0, numbered, screen);
        return screen.ToString();
    }

    private static void Show(GameObject go, int depth, List<GameObject> numbered, StringBuilder screen) {
        // An inactive object hides its whole subtree: nothing in it is printed or numbered, so no
        // command can reach it.
        if (!go.activeSelf)
            return;
        numbered.Add(go);
        screen.Append($"{numbered.Count,3} {new string(' ', 2 * depth)}{go.name}");
        // The first matching case gives each component's text; a button shows only when disabled,
        // and kinds not listed add nothing.
        foreach (Component c in go.Components)
            screen.Append(c switch {
                TMP_InputField input => $" [{input.text}]",
                TextMeshProUGUI label => $" \"{label.text}\"",
                Toggle toggle => toggle.isOn ? " (on)" : " (off)",
                Button button when !button.IsInteractable() => " (disabled)",
                Image image => " " + image.color,
                Animator animator => " {" + animator + "}",
                _ => ""
            });
        screen.AppendLine();
        for (int i = 0; i < go.transform.childCount; i++)
            Show(go.transform.GetChild(i).gameObject, depth + 1, numbered, screen);
    }
}
