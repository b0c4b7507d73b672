/*
 * Checks Color3Grading by sending its message methods in host order and reading each frame's draws
 * from the lines that the stub Blit prints. Start and Render wrap the setup and one
 * camera-to-screen frame. The facts cover grading, a missing LUT, BlendTo timing and callback, and
 * which shaders and passes draw during and outside a transition.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Unity と同じ順にメッセージを送り、描画を Blit の出力行で確かめる
/// </summary>
public class Color3GradingTests
{
    readonly RenderTexture _camera = new RenderTexture(256, 256, 24) { name = "camera" };

    readonly RenderTexture _screen = new RenderTexture(256, 256, 24) { name = "screen" };

    static Texture2D Named(string name)
    {
        return new Texture2D(1024, 32) { name = name };
    }

    static void Send(Color3Grading grading, string message, params object[] parameters)
    {
        // Finds non-public instance methods by name and calls them even while the component is
        // disabled, unlike the Send in the example host.
        typeof(Color3Grading).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grading, parameters);
    }

    /// <summary>
    /// OnEnable を送り、有効なままなら Start を送る
    /// </summary>
    static Color3Grading Start(Texture2D lut, Texture2D mask = null)
    {
        var grading = new Color3Grading { LutTexture = lut, MaskTexture = mask };
        Send(grading, "OnEnable");
        if (grading.enabled)
        {
            Send(grading, "Start");
        }
        return grading;
    }

    /// <summary>
    /// 1フレーム描画し、Blit の出力行を返す
    /// </summary>
    string[] Render(Color3Grading grading)
    {
        var console = Console.Out;
        var output = new StringWriter();
        // Only this call's console output is captured, and the original writer is restored before
        // the lines are split.
        Console.SetOut(output);
        Send(grading, "OnRenderImage", _camera, _screen);
        Console.SetOut(console);
        // RemoveEmptyEntries drops the empty piece after the final newline, so a frame that draws
        // nothing gives an empty array.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void GradesTheFrameThroughTheLut()
    {
        var grading = Start(Named("warm"));

        Assert.Equal(new[] { "Blit camera -> screen Hidden/Color3Grading _LerpTex=warm all passes" }, Render(grading));
    }

    [Fact]
    public void WithoutALutDisablesItselfAndCopiesTheSource()
    {
        Assert.False(Start(null).enabled);

        var grading = Start(Named("warm"));
        // Dropping the LUT after start must turn the next frame into a plain copy and disable the
        // component.
        grading.LutTexture = null;

        Assert.Equal(new[] { "Blit camera -> screen" }, Render(grading));
        Assert.False(grading.enabled);
    }

    [Fact]
    public void BlendToRisesToOneOverTheGivenTimeAndCallsBackOnce()
    {
        var grading = Start(Named("warm"));
        grading.BlendTo(null, 1, null);
        Assert.False(grading.IsBlending);

        var calls = 0;
        grading.BlendTo(Named("cold"), 1, () => calls++);
        // Time.deltaTime is static, so each test that sends Update sets it first; with a
        // one-second blend, each Update adds 0.25, giving 0.25, 0.5 and 0.75.
        Time.deltaTime = 0.25f;
        foreach (var amount in new[] { 0.25f, 0.5f, 0.75f })
        {
            Send(grading, "Update");
            Assert.Equal(amount, grading.BlendAmount);
            Assert.True(grading.IsBlending);
            Assert.Equal(0, calls);
        }
        // The fourth Update reaches 1 and calls back; the fifth must neither call back again nor
        // move the amount.
        Send(grading, "Update");
        Send(grading, "Update");

        Assert.Equal(1f, grading.BlendAmount);
        Assert.False(grading.IsBlending);
        Assert.Equal(1, calls);
        Assert.Equal(new[] { "Blit camera -> screen Hidden/Color3Grading _LerpTex=cold all passes" }, Render(grading));
    }

    [Fact]
    public void DuringATransitionBlendsThroughTheMaskWhenThereIsOne()
    {
        var grading = Start(Named("warm"));
        grading.BlendTo(Named("cold"), 1, null);
        // Half a second into a one-second blend gives an amount of 0.5.
        Time.deltaTime = 0.5f;
        Send(grading, "Update");

        Assert.Equal(new[] { "Blit camera -> active Hidden/Color3Grading pass 1" }, Render(grading));

        // Adding a mask mid-blend puts a Color3BlendMask pass ahead of the grading pass.
        grading.MaskTexture = Named("vignette");
        Assert.Equal(new[]
        {
            "Blit camera -> active Hidden/Color3BlendMask _BlendAmount=0.5 _LerpTex=cold _MaskTex=vignette pass 0",
            "Blit camera -> active Hidden/Color3Grading _BlendAmount=0.5 _LerpTex=camera pass 1"
        }, Render(grading));
    }

    [Fact]
    public void OutsideATransitionMasksTheBlendLut()
    {
        var grading = Start(Named("warm"), Named("vignette"));
        grading.LutBlendTexture = Named("cold");

        Assert.Equal(new[]
        {
            "Blit camera -> active Hidden/Color3Mask _MaskTex=vignette pass 0",
            "Blit camera -> active Hidden/Color3Blend _LerpTex=camera pass 1"
        }, Render(grading));
    }
}
