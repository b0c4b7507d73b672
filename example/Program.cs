// Unity ホストの役: カメラ上の Color3Grading を作り、Unity と同じ順にメッセージを送る。
// 使い方: dotnet run --project example -- LUT [BLEND_LUT SECONDS [MASK]]
using System;
using System.Reflection;
using UnityEngine;

// Acts as a host for a Color3Grading: it sends the component its messages by reflection, in host
// order, and the stub prints what it draws. It grades one frame first. Given a blend LUT and a
// number of seconds, it then calls BlendTo and steps Update plus a render every quarter second.
// This goes on until blending stops or the component disables itself, and then it sends OnDisable.
var grading = new Color3Grading
{
    LutTexture = args[0] == "" ? null : new Texture2D(1024, 32) { name = args[0] },
    MaskTexture = args.Length > 3 ? new Texture2D(256, 256) { name = args[3] } : null
};
var camera = new RenderTexture(256, 256, 24) { name = "camera" };
var screen = new RenderTexture(256, 256, 24) { name = "screen" };

// Unity と同様、有効なコンポーネントにだけ送る
void Send(string message, params object[] parameters)
{
    if (grading.enabled)
    {
        typeof(Color3Grading).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grading, parameters);
    }
}

Send("OnEnable");
Send("Start");
Send("OnRenderImage", camera, screen);

if (args.Length > 2)
{
    grading.BlendTo(new Texture2D(1024, 32) { name = args[1] }, float.Parse(args[2]), () => Console.WriteLine("BlendTo finished"));
    Time.deltaTime = 0.25f;
    while (grading.IsBlending && grading.enabled)
    {
        Send("Update");
        Console.WriteLine("BlendAmount " + grading.BlendAmount);
        Send("OnRenderImage", camera, screen);
    }
}

Console.WriteLine("enabled: " + grading.enabled);
Send("OnDisable");
