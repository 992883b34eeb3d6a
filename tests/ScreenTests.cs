/*
 * Drives the two ranking screens through Host and checks Host.Show's one-line summary or the
 * console, which the constructor captures so that lines such as OpenURL, PlayOneShot and the
 * server's stored-name report can be matched. xUnit builds a new instance for each test, so this
 * setup runs before every test and Dispose after it. Tests that need the ranking server start it
 * at the prepared address, and Dispose stops it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The ranking screens' jobs, through the example's host as it joins them. Every test points the game's
// address at a free loopback port, where a test that needs the ranking server starts the stand-in.
public class ScreenTests : IDisposable
{
    /// <summary>
    /// Console.SetOut is process-wide, so the writer in place before the test is kept for Dispose
    /// to put back.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();
    private readonly string address;
    private RankingServer server;

    public ScreenTests()
    {
        // Port 0 has the system pick a free port; the listener stops at once, so until a test
        // starts the server nothing answers there.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", "https://ranking.example/=" + address);
        // Set only in memory, without Save, so every test starts with no stored id or consent and
        // the settings file is left alone.
        PlayerPrefs.SetInt("RANKUID", 0);
        PlayerPrefs.SetInt("POLICYOK", 0);
        Console.SetOut(output);
    }

    public void Dispose()
    {
        server?.Stop();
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
        // 0 goes back to title and 1 to result; the faded-out screen, untouched toggle and absent
        // header are matched too.
        Assert.Contains("fade 1.00 toggle off header - scene " + scene + " ", host.Show());
    }

    [Fact]
    public void ConsentButtonsDoNothingWhileTheSceneFadesIn()
    {
        foreach (var button in new[] { "tapPP", "tapBackBtn" }) {
            // A new host clears the last one's objects, and a single frame leaves the fade-in
            // running when the button is pressed; no sound means the press was ignored.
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

    [Fact]
    public void RegisteringANameStoresTheIdAndConsentThenLoadsTheRankScene()
    {
        server = new RankingServer(address);
        var host = Start("rankchk");
        host.Send("name=Tama");
        host.Send("toggle");
        var clock = Stopwatch.StartNew();
        host.Send("tapAddBtn");
        // Send returns only after every pending wait has run in real time, so the registration
        // takes at least 1.5 s.
        Assert.True(clock.Elapsed.TotalSeconds >= 1.5);
        Assert.Contains("stored uid 1 name Tama", output.ToString());
        // The server's first uid is 1; after the fade-out the rank scene is loaded, and the toggle
        // stays on but is disabled.
        Assert.Equal("panels [successPanel] mask 0.00 fade 1.00 toggle on,locked header - scene rank RANKUID 1 POLICYOK 1", host.Show());
    }

    [Fact]
    public void ChangingTheNameShowsItInTheHeaderAndATapClosesTheResult()
    {
        server = new RankingServer(address);
        var host = Start("nameinput");
        host.Send("SlideInFirst");
        host.Send("name=Mike");
        host.Send("tapAddBtn");
        Assert.StartsWith("panels [successPanel] mask 0.50 fade 0.00 toggle - header \"Mike\" ", host.Show());
        Assert.EndsWith("RANKUID 1 POLICYOK 0", host.Show());
        host.Send("tap");
        Assert.StartsWith("panels [] mask 0.00 ", host.Show());
        host.Send("SlideInFirst");
        Assert.StartsWith("panels [namePanel] ", host.Show());
        // The header shows the name sent, not one typed while the request is pending.
        host.Send("name=Tora");
        ((NameInputManager)typeof(Host).GetField("screen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host)).tapAddBtn();
        host.Send("name=Kuro");
        Assert.Contains("header \"Tora\" ", host.Show());
    }

    [Fact]
    public void NothingIsSentWithTheTermsToggleOff()
    {
        server = new RankingServer(address);
        var host = Start("rankchk");
        host.Send("name=Tama");
        host.Send("tapAddBtn");
        // The server prints a line for every name it stores, so none means no request reached it.
        Assert.DoesNotContain("RankingServer", output.ToString());
        Assert.StartsWith("panels [] ", host.Show());
    }

    [Fact]
    public void ABlankNameIsSentAsTheDefaultName()
    {
        server = new RankingServer(address);
        var host = Start("rankchk");
        host.Send("name=   ");
        host.Send("toggle");
        host.Send("tapAddBtn");
        // Three spaces count as blank, and the server receives the default name instead.
        Assert.Contains("stored uid 1 name ななしのねこ", output.ToString());
    }

    [Fact]
    public void AnUnreachableServerShowsTheFailurePanelAndARetryThenSucceeds()
    {
        var host = Start("rankchk");
        host.Send("toggle");
        host.Send("tapAddBtn");
        // No server listens yet, so the request fails.
        Assert.StartsWith("panels [failedPanel] ", host.Show());
        host.Send("tap");
        Assert.StartsWith("panels [] ", host.Show());
        server = new RankingServer(address);
        host.Send("tapAddBtn");
        Assert.StartsWith("panels [successPanel] ", host.Show());
    }
}
