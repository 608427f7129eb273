using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The start as the player program runs it: the entry scene, then frames, up to the wait for the hidden protocol key.
/// </summary>
public class StartTests
{
    [Fact]
    public void StartShowsThePreloaderInitializesTheFormsAndWaitsForTheProtocolKey()
    {
        TestHost.NewScene();
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            Program.BuildScene();
            // The condition never holds, so exactly 90 frames run and the returned false is
            // ignored.
            TestHost.StepUntil(() => false, 90);
        }
        finally
        {
            // Restored in finally so a throw during start-up cannot leave later tests writing into
            // this log.
            Console.SetOut(console);
        }
        string lines = log.ToString();

        FormPreloader preloader = (FormPreloader) UnityEngine.Object.FindObjectOfType(typeof(FormPreloader));
        Assert.NotNull(preloader);
        Assert.True(preloader.Widget.Active);
        Assert.Equal(GlobalConstants.HintsStrings.PreloaderMessages["en"]["gui"], preloader.LoadingText.Text);

        Assert.True(GUIBehaviour.instance.Initialized);
        Assert.True(GUIBehaviour.instance.forms_instances.ContainsKey("FormLoading"));

        Assert.False(ProtocolCipher.initialized);
        Assert.Contains("App: Starting app", lines);
        // Searching only after InitializingGUI shows the wait message came after GUI set-up began;
        // if that marker is missing, IndexOf gives -1 and Substring throws.
        Assert.Contains("ProtocolCipher: Wating for secure protocol to initialize", lines.Substring(lines.IndexOf("InitializingGUI")));
        Assert.False(App.instance.FirstSyncSent);

        Assert.DoesNotContain("[Exception]", lines);
        Assert.DoesNotContain("[Error]", lines);
    }
}
