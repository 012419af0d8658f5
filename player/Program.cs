// The start: does the host's (Unity's) part for the game. Boots it, runs frames at the game's frame rate,
// and reads device input from standard input, a line each:
// tap X Y, key NAME, click NAME, pause, resume, net off, net on, quit.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

class Program
{
    static void Main(string[] args)
    {
        // The first argument other than --offline is the data path, so "save --offline" stores
        // under save with the network off.
        string path = args.FirstOrDefault(a => a != "--offline");
        if (path != null) Application.persistentDataPath = path;
        if (args.Contains("--offline")) Application.internetReachability = NetworkReachability.NotReachable;

        Host.Boot(typeof(GameMain).Assembly);
        // Reading on a pool thread keeps frames running while no line has arrived, and at most one
        // line is handled per frame.
        Task<string> next = Task.Run(Console.ReadLine);
        Action release = null;
        while (true)
        {
            // Presses are released on the next loop, so a press and its release fall in
            // consecutive frames.
            release?.Invoke();
            release = null;
            if (next.IsCompleted)
            {
                // A null line means standard input has ended, which is handled as quit.
                string line = next.Result ?? "quit";
                // The appended empty word lets short lines index w[1]: net alone turns the network
                // off, and tap alone fails to parse and is reported as bad input.
                string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("").ToArray();
                next = Task.Run(Console.ReadLine);
                try
                {
                    switch (w[0])
                    {
                        case "tap":
                            float x = float.Parse(w[1]), y = float.Parse(w[2]);
                            Input.SetTouch(TouchPhase.Began, x, y);
                            release = () => Input.SetTouch(TouchPhase.Ended, x, y);
                            break;
                        case "key":
                            KeyCode key = Enum.Parse<KeyCode>(w[1]);
                            Input.SetKey(key, true);
                            release = () => Input.SetKey(key, false);
                            break;
                        case "click":
                            GameObject.Find(w[1]).GetComponent<Button>().onClick.Invoke();
                            break;
                        case "pause":
                        case "resume":
                            Host.Pause(w[0] == "pause");
                            break;
                        case "net":
                            Application.internetReachability = w[1] == "on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                            break;
                        case "quit":
                            Host.Quit();
                            // One last frame runs the work the quit messages queued, such as
                            // deferred destroys and operations.
                            Host.Frame();
                            return;
                        default:
                            Console.WriteLine("unknown input: " + line);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("bad input: " + line + " (" + e.Message + ")");
                }
            }
            Host.Frame();
            // The sleep ignores how long the frame took: a rate of 60 sleeps 16 ms, and the unset
            // -1 falls back to 30 and sleeps 33 ms.
            Thread.Sleep(1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30));
        }
    }
}
