// The start of the game on this machine: does the Unity player's part (DESIGN.md "The start"). Builds the start scene,
// runs the engine loop and stands in for screen and touch through a text console, one command a line:
//   screen | press <view key> <button name or path> | type <view key> <field name or path> <text> | back
//   wait <seconds> | quit
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MELLENIA.GUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    const float StepSeconds = 0.5f;

    public static int Main()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HTTP_PROXY")))
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + StartConnectivityResponder());
        StartScene.Build();
        EngineHost.RunSeconds(StepSeconds);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                switch (words[0])
                {
                    case "quit": EngineHost.Quit(); return 0;
                    case "screen": Console.WriteLine(Screen()); break;
                    case "wait": EngineHost.RunSeconds(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); continue;
                    case "back": EngineHost.PressKey(KeyCode.Escape); break;
                    case "press": Press(words[1], words[2]); break;
                    case "type": Type(words[1], words[2]); break;
                    default: Console.WriteLine("commands: screen, press <view> <button>, type <view> <field> <text>, back, wait <s>, quit"); continue;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is FormatException)
            {
                Console.WriteLine("> " + e.Message);
            }
            EngineHost.RunSeconds(StepSeconds);
        }
        EngineHost.Quit();
        return 0;
    }

    // The open screen and popups, each with the texts it shows and the names of its active buttons.
    public static string Screen()
    {
        var text = new StringBuilder();
        foreach (var view in UnityEngine.Object.FindObjectsOfType<GuiBaseView>())
        {
            text.AppendLine("[" + view.ViewKey + "]");
            foreach (var label in view.GetComponentsInChildren<TMP_Text>())
                if (!string.IsNullOrWhiteSpace(label.text)) text.AppendLine("  " + label.gameObject.name + ": " + label.text.Trim());
            var buttons = view.GetComponentsInChildren<Button>().Where(b => b.interactable).Select(b => PathIn(view.transform, b.transform));
            text.AppendLine("  buttons: " + string.Join(", ", buttons));
        }
        return text.ToString();
    }

    // As Unity's event system does, an exception thrown by the button's listeners is logged and the game goes on.
    public static void Press(string viewKey, string button)
    {
        var found = Find<Button>(viewKey, button);
        try { found.OnPointerClick(new PointerEventData()); }
        catch (Exception e) { Debug.LogException(e); }
    }

    public static void Type(string viewKey, string fieldAndText)
    {
        // A field's name may hold spaces ("TextMeshPro - InputField"): the longest name or path that starts the line wins.
        var name = UnityEngine.Object.FindObjectsOfType<GuiBaseView>().Where(v => v.ViewKey == viewKey)
            .SelectMany(v => v.GetComponentsInChildren<TMP_InputField>().SelectMany(c => new[] { c.gameObject.name, PathIn(v.transform, c.transform) }))
            .Where(n => fieldAndText == n || fieldAndText.StartsWith(n + " ")).OrderByDescending(n => n.Length).FirstOrDefault();
        var words = name != null ? new[] { name, fieldAndText.Substring(Math.Min(fieldAndText.Length, name.Length + 1)) } : fieldAndText.Split(new[] { ' ' }, 2);
        var field = Find<TMP_InputField>(viewKey, words[0]);
        field.text = words.Length > 1 ? words[1] : "";
        field.onEndEdit.Invoke(field.text);
    }

    static T Find<T>(string viewKey, string nameOrPath) where T : Component
    {
        var view = UnityEngine.Object.FindObjectsOfType<GuiBaseView>().FirstOrDefault(v => v.ViewKey == viewKey)
            ?? throw new ArgumentException("no open view " + viewKey);
        var found = view.GetComponentsInChildren<T>().FirstOrDefault(c => c.gameObject.name.Trim() == nameOrPath || PathIn(view.transform, c.transform) == nameOrPath);
        return found != null ? found : throw new ArgumentException("no " + typeof(T).Name + " " + nameOrPath + " on " + viewKey);
    }

    static string PathIn(Transform root, Transform t)
    {
        var path = t.name;
        for (var p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
        return path;
    }

    // The connectivity check asks a fixed Internet address; through the default web proxy it reaches this loopback
    // responder instead, which answers every request with 204 No Content.
    static int StartConnectivityResponder()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var buffer = new byte[4096];
                    stream.Read(buffer, 0, buffer.Length);
                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
