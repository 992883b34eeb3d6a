using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The ranking screens' jobs, through the example's host as it joins them.
public class ScreenTests : IDisposable
{
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();

    public ScreenTests()
    {
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    private static Host Start(string screenName)
    {
        var host = new Host(screenName);
        host.Run();
        return host;
    }

    [Fact]
    public void TermsButtonOpensThePolicyAddress()
    {
        Start("rankchk").Send("tapPP");
        Assert.Contains("OpenURL http://ranking.example/portal/policy/index.html", output.ToString());
    }

    [Theory]
    [InlineData(0, "title")]
    [InlineData(1, "result")]
    public void BackLoadsTheSceneTheConsentScreenCameFrom(int rankSeniKbn, string scene)
    {
        var host = Start("rankchk");
        host.Send("rankSeniKbn=" + rankSeniKbn);
        host.Send("tapBackBtn");
        Assert.Contains("fade 1.00 toggle off header - scene " + scene + " ", host.Show());
    }

    [Fact]
    public void ConsentButtonsDoNothingWhileTheSceneFadesIn()
    {
        foreach (var button in new[] { "tapPP", "tapBackBtn" }) {
            var host = new Host("rankchk");
            PlayerLoop.RunFrame();
            host.Send(button);
        }
        Assert.DoesNotContain("PlayOneShot", output.ToString());
    }

    [Fact]
    public void NamePanelOpensWithTheMaskAndNotAgainWhileOpen()
    {
        var host = Start("nameinput");
        host.Send("SlideInFirst");
        host.Send("SlideInFirst");
        Assert.StartsWith("panels [namePanel] mask 0.50 ", host.Show());
        Assert.Single(Regex.Matches(output.ToString(), "PlayOneShot"));
    }

    [Fact]
    public void CancelSlidesTheNamePanelOutAndDropsTheMask()
    {
        var host = Start("nameinput");
        host.Send("SlideInFirst");
        host.Send("tapBackBtn");
        Assert.StartsWith("panels [] mask 0.00 ", host.Show());
        host.Send("SlideInFirst");
        Assert.StartsWith("panels [namePanel] mask 0.50 ", host.Show());
    }
}
