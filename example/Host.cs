// The host's part, as the engine and a screen's scene would do it: builds the scene's objects,
// wired as in the Inspector, passes the player's input on and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// The screen component whose public methods Send calls by name; it is a RankChk or a
    /// NameInputManager.
    /// </summary>
    private readonly MonoBehaviour screen;
    private readonly FDManager fader;
    /// <summary>
    /// Panels by name; Show lists those at inPosition.y.
    /// </summary>
    private readonly Dictionary<string, GameObject> panels = new Dictionary<string, GameObject>();
    /// <summary>
    /// Set only on rankchk, as headNameTxt is set only on nameinput; Show prints "-" for whichever
    /// is null.
    /// </summary>
    private readonly Toggle toggle;
    private readonly Text headNameTxt;
    /// <summary>
    /// Writes typed text into the name field: an InputField on rankchk, a Text on nameinput.
    /// </summary>
    private readonly Action<string> typeName;
    private readonly Vector3 inPosition = new Vector3(0, 0, 0), outPosition = new Vector3(0, -800, 0);

    public Host(string screenName)
    {
        // Engine state is static, so without this an earlier host's behaviours, coroutines and
        // invokes would still run and keep Run looping.
        PlayerLoop.Clear();
        // 一覧は操作を受け付け、名前入力パネルは閉じている
        RankListManager.noTapFlg = false;
        RankListManager.noNameInputFlg = false;
        // Its Awake sets FDManager's static instance, which every static fade call needs.
        fader = new GameObject().AddComponent<FDManager>();
        // Clip 0 is named se_tap; AudioSource.PlayOneShot here prints the clip name, which the
        // tests count as a played sound.
        new GameObject().AddComponent<SoundManager>().seClips = new[] { new AudioClip { name = "se_tap" } };

        if (screenName == "rankchk") {
            var rankChk = new GameObject().AddComponent<RankChk>();
            toggle = rankChk.chkTgl = new GameObject().AddComponent<Toggle>();
            rankChk.nameText = new GameObject().AddComponent<InputField>();
            typeName = text => rankChk.nameText.text = text;
            rankChk.successPanel = Panel("successPanel");
            rankChk.failedPanel = Panel("failedPanel");
            screen = rankChk;
        } else if (screenName == "nameinput") {
            var nameInput = new GameObject().AddComponent<NameInputManager>();
            nameInput.namePanel = Panel("namePanel");
            nameInput.nameIpt = new GameObject().AddComponent<Text>();
            typeName = text => nameInput.nameIpt.text = text;
            headNameTxt = nameInput.headNameTxt = new GameObject().AddComponent<Text>();
            nameInput.successPanel = Panel("successPanel");
            nameInput.failedPanel = Panel("failedPanel");
            screen = nameInput;
        } else {
            throw new ArgumentException("no screen " + screenName);
        }
        // The fields are set by name at runtime, so one block serves both screen types; a type
        // lacking one of them throws here.
        dynamic slides = screen;
        slides.inPosition = inPosition;
        slides.outPosition = outPosition;
        slides.duration = 0.3f;
    }

    /// <summary>
    /// New panels start out of view.
    /// </summary>
    private GameObject Panel(string name)
    {
        var panel = new GameObject();
        panel.transform.localPosition = outPosition;
        panels[name] = panel;
        return panel;
    }

    // Any other word than these presses the button whose On Click calls that method.
    public void Send(string input)
    {
        if (input.StartsWith("name=")) {
            typeName(input.Substring("name=".Length));
        } else if (input == "toggle") {
            toggle.OnPointerClick();
        } else if (input == "tap") {
            Input.ReportKeyUp(KeyCode.Mouse0);
        } else if (input.StartsWith("rankSeniKbn=")) {
            CommonItem.rankSeniKbn = int.Parse(input.Substring("rankSeniKbn=".Length));
        } else {
            // Any public method of the screen with that name, such as tapAddBtn, called with no
            // arguments.
            var onClick = screen.GetType().GetMethod(input) ?? throw new ArgumentException("no button calls " + input);
            onClick.Invoke(screen, null);
        }
        // Frames run until nothing is pending, so Show sees the input's settled result.
        Run();
    }

    // About sixty frames a second, until no coroutine or Invoke is pending.
    public void Run()
    {
        // A do loop gives one frame even when nothing is pending, which a reported tap needs to
        // reach Update.
        do {
            PlayerLoop.RunFrame();
            // Time.time follows the real clock, so a 0.5 s fade lasts about thirty frames.
            Thread.Sleep(16);
        } while (PlayerLoop.pending);
    }

    // The panels in view (they slide vertically), mask, fade, toggle, header, scene and settings.
    public string Show() =>
        "panels [" + string.Join(" ", panels.Where(panel => panel.Value.transform.localPosition.y == inPosition.y).Select(panel => panel.Key)) + "]"
        + $" mask {fader.maskAlpha:0.00} fade {fader.fadeAlpha:0.00}"
        + " toggle " + (toggle == null ? "-" : (toggle.isOn ? "on" : "off") + (toggle.enabled ? "" : ",locked"))
        + " header " + (headNameTxt == null ? "-" : "\"" + headNameTxt.text + "\"")
        + " scene " + (SceneManager.loadedScene ?? "-")
        + " RANKUID " + PlayerPrefs.GetInt("RANKUID", 0) + " POLICYOK " + PlayerPrefs.GetInt("POLICYOK", 0);
}
