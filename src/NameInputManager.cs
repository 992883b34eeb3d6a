/*
 * Sends a new display name to a ranking server from a slide-in name panel, then shows whether it
 * worked. SlideInFirst opens the panel. tapAddBtn builds the request, and HttpUpdUserName waits on
 * it through CheckTimeOut before sliding in the success or failed panel. Three private flags share
 * the state: noAddTapFlg blocks repeated taps, addResultFlg records which result panel is showing,
 * and updateTapOKFlg lets the next click in Update dismiss that panel. Every panel movement goes
 * through StartSlidePanel, and RankListManager.noNameInputFlg marks the panel as open to other
 * code.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NameInputManager : MonoBehaviour {
    public GameObject namePanel;
    public Text nameIpt;
    public GameObject successPanel;
    public GameObject failedPanel;

    /// <summary>
    /// Target local positions used for every panel passed in, so all panels slide to the same in
    /// and out points.
    /// </summary>
    public Vector3 inPosition;
    public Vector3 outPosition;
    public float duration;
    /// <summary>
    /// Maps the elapsed fraction 0..1 of a slide to the fraction of distance travelled; the default
    /// is linear.
    /// </summary>
    public AnimationCurve animCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public Text headNameTxt;

    /// <summary>
    /// Set while a request or slide-out is pending so that add and back taps are ignored. It is
    /// cleared when a result arrives or a masked slide-out starts.
    /// </summary>
    private bool noAddTapFlg;
    /// <summary>
    /// True when the last request succeeded; Update reads it to pick which result panel to slide
    /// away.
    /// </summary>
    private bool addResultFlg = true;
    /// <summary>
    /// Set only when a result panel appears, so one click then dismisses it.
    /// </summary>
    private bool updateTapOKFlg;

    // タッチした位置
    private Vector3 touchStartPos = new Vector3();
    // スワイプ終了時の位置
    private Vector3 touchEndPos;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyUp(KeyCode.Mouse0) && (updateTapOKFlg == true)) {
            // Cleared before the work so that the dismissal runs once per result.
            updateTapOKFlg = false;

            SoundManager.Instance.PlaySE(0);
            FDManager.halfFadeOut();
            // Clearing this lets SlideInFirst open the panel again.
            RankListManager.noNameInputFlg = false;
            if (addResultFlg == true) {
                // Passing true makes StartSlidePanel clear noAddTapFlg, which re-enables the add
                // and back buttons.
                SlideOut(successPanel, true);
            } else {
                SlideOut(failedPanel, true);
            }
        }
    }

    public void SlideInFirst() {
        // Returns early while the ranking list blocks taps or the name panel is already open, so
        // the panel cannot open twice.
        if (RankListManager.noTapFlg == true || RankListManager.noNameInputFlg == true) { return; }

        SoundManager.Instance.PlaySE(0);
        RankListManager.noNameInputFlg = true;
        SlideIn(namePanel, true);
    }

    // UIパネルが現在位置に出現する
    public void SlideIn(GameObject obj, bool maskOnFlg) {
        StartCoroutine(StartSlidePanel(true, obj, maskOnFlg));
    }

    // UIパネルが現在位置から消える
    public void SlideOut(GameObject obj, bool maskOffFlg) {
        StartCoroutine(StartSlidePanel(false, obj, maskOffFlg));
    }

    // UIパネルを移動させるコルーチン
    private IEnumerator StartSlidePanel(bool isSlideIn, GameObject obj, bool maskFlg) {
        float startTime = Time.time;

        // Distance is measured from the panel's current position, so a panel caught mid-slide
        // still ends exactly on the target.
        var startPos = obj.transform.localPosition;
        Vector3 moveDistance;
        if (isSlideIn) {
            // パネルを現在位置へ
            moveDistance = inPosition - startPos;

            if (maskFlg == true) {
                // Only masked slide-ins dim the screen. Result panels slide in unmasked, so the
                // dim from the name panel stays until Update fades it out.
                FDManager.halfFadeIn();
            }
        } else {
            // パネルを消す方向へ
            moveDistance = outPosition - startPos;

            if (maskFlg == true) {
                // Only masked slide-outs re-enable taps. The unmasked slide-outs after a response
                // leave the flag to the response handler.
                noAddTapFlg = false;
            }
        }

        // With duration 0.5, at 0.25 s the curve is evaluated at 0.5, which puts the panel halfway
        // on the default curve. If duration is 0 or less, the loop is skipped and the panel jumps
        // straight to the target.
        while (Time.time - startTime < duration) {
            obj.transform.localPosition = startPos + moveDistance * animCurve.Evaluate((Time.time - startTime) / duration);
            yield return 0;
        }

        // 最後に必ず目標位置へ移動する
        obj.transform.localPosition = startPos + moveDistance;
    }

    public void tapAddBtn() {
        if (noAddTapFlg == true) { return; }

        noAddTapFlg = true;
        SoundManager.Instance.PlaySE(0);

        string nameStr = string.Empty;

        // A blank or whitespace-only entry is replaced by a fixed default name. Otherwise the
        // trimmed text is both sent and later shown.
        if (nameIpt.text.Trim() == string.Empty) {
            nameStr = "ななしのねこ";
        } else {
            nameStr = nameIpt.text.Trim();
        }

        // The stored ranking id, or 0 when none has been saved yet.
        int uid = PlayerPrefs.GetInt("RANKUID", 0);
        // The name and unit are URL-escaped so that non-ASCII text survives in the query string.
        StartCoroutine(HttpUpdUserName("https://ranking.example/rankingNameUpdate.php?aid=51&os=1&uid=" + uid.ToString() + "&name=" + WWW.EscapeURL(nameStr) + "&unit=" + WWW.EscapeURL("匹"), nameStr));
    }

    public void tapBackBtn() {
        if (noAddTapFlg == true) { return; }

        noAddTapFlg = true;
        FDManager.halfFadeOut();
        RankListManager.noNameInputFlg = false;

        SoundManager.Instance.PlaySE(0);
        SlideOut(namePanel, true);
    }

    // ユーザーネームのHTTP処理
    private IEnumerator HttpUpdUserName(string url, string nameStr) {
        var www = new WWW(url);
        // Resumes once the download completes or 10 seconds have passed.
        yield return StartCoroutine(CheckTimeOut(www, 10));

        if (www.error != null) {
            // ネットワークに繋がらない
            Debug.Log("ユーザー名更新失敗");

            SlideOut(namePanel, false);
            SlideIn(failedPanel, false);
            noAddTapFlg = false;
            addResultFlg = false;
            updateTapOKFlg = true;

        } else if (www.isDone) {
            // 通信が終わった
            string[] responses = www.text.Split(',');
            // The reply is comma-separated. The first field must be exactly "success", and an
            // optional second field becomes the new ranking id.
            if (responses[0] == "success") {
                SlideOut(namePanel, false);
                SlideIn(successPanel, false);
                noAddTapFlg = false;

                // ヘッダーネームと保存されている名前を差し替える
                headNameTxt.text = nameStr;

                // The id is replaced only when the server sends one.
                if (responses.Length > 1) {
                    // uidを更新する
                    PlayerPrefs.SetInt("RANKUID", int.Parse(responses[1]));
                    PlayerPrefs.Save();
                }

                addResultFlg = true;
                updateTapOKFlg = true;
            } else {
                // ネットワーク処理エラー
                Debug.Log("ユーザー名更新失敗");

                SlideOut(namePanel, false);
                SlideIn(failedPanel, false);
                noAddTapFlg = false;
                addResultFlg = false;
                updateTapOKFlg = true;
            }
        }
    }

    // 通信タイムアウト監視
    private IEnumerator CheckTimeOut(WWW www, float timeout) {
        float requestTime = Time.time;

        // Polls once per frame. On timeout it shows the failed panel and sets the flags itself,
        // then stops waiting.
        while (!www.isDone) {
            if (Time.time - requestTime < timeout) {
                yield return null;
            } else {
                Debug.Log("TimeOut");

                SlideOut(namePanel, false);
                SlideIn(failedPanel, false);
                noAddTapFlg = false;
                addResultFlg = false;
                updateTapOKFlg = true;

                break;
            }
        }

        yield return null;
    }
}
