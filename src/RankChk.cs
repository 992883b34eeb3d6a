/*
 * Runs a ranking consent screen: the player must tick a policy toggle and submit a name, which is
 * sent to the ranking server. tapAddBtn builds the request, and HttpUpdUserName waits through
 * CheckTimeOut and then slides in a success or failed panel. On success, the returned id and a
 * consent marker are saved and the rank scene loads 1.5 seconds later through loadNext. The
 * noTapFlg, nextOKFlg and addOKFlg flags, together with the scene fade flag, gate every button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// ランキング利用確認画面
public class RankChk : MonoBehaviour
{
    public Toggle chkTgl; 
    public InputField nameText;
    /// <summary>
    /// Set by a submit or back tap. It is cleared only when the failed panel is dismissed, so after
    /// a back tap it stays set until the scene changes.
    /// </summary>
    private bool noTapFlg;

    public GameObject successPanel;
    public GameObject failedPanel;
    public Vector3 inPosition;
    public Vector3 outPosition;
    public float duration;
    private bool nextOKFlg;  // 次ページTAP OK用
    private bool addOKFlg;   // ネットワーク処理成功/失敗
    public AnimationCurve animCurve = AnimationCurve.Linear(0, 0, 1, 1);

    // Use this for initialization
    void Start () {
        // Fades in when the scene starts; the buttons ignore taps while FDManager.nowFadeFlg is
        // set.
        FDManager.sceneFade();
	}
	
	// Update is called once per frame
	void Update () {
        // A click only acts after failure. After success, addOKFlg stays true and the scene change
        // from loadNext takes over.
        if( Input.GetKeyUp(KeyCode.Mouse0) && (nextOKFlg == true) ) {
            nextOKFlg = false;

            SoundManager.Instance.PlaySE(0);
            if (addOKFlg == false) {
                // エラーメッセージ表示中
                SlideOut(failedPanel);
                noTapFlg = false;
            }
        }
    }


    public void tapPP() {
        // Blocked while a request runs, a result is showing, after success, or during a fade.
        if ((noTapFlg == true) || (nextOKFlg == true) || (addOKFlg == true) || FDManager.nowFadeFlg) { return; }
        SoundManager.Instance.PlaySE(0);

        // 規約ページ表示へ
        Application.OpenURL("http://ranking.example/portal/policy/index.html");
    }


    public void tapAddBtn() {
        // Also refuses to submit until the policy toggle is on.
        if( (noTapFlg == true) || (nextOKFlg == true) || ( chkTgl.isOn == false) || (addOKFlg == true) || FDManager.nowFadeFlg) { return; }

        noTapFlg = true;
        SoundManager.Instance.PlaySE(0);

        // ユーザー名をDBに登録する
        string nameStr = string.Empty;
        
        // A blank entry falls back to the same fixed default name used elsewhere.
        if (nameText.text.Trim() == string.Empty) {
            nameStr = "ななしのねこ";
        } else {
            nameStr = nameText.text.Trim();
        }

        int uid = PlayerPrefs.GetInt("RANKUID", 0);
        // Same request format as the name-change screen; the name and unit are escaped for the
        // query string.
        StartCoroutine( HttpUpdUserName( "https://ranking.example/rankingNameUpdate.php?aid=51&os=1&uid=" + uid.ToString() + "&name=" + WWW.EscapeURL(nameStr) + "&unit=" + WWW.EscapeURL("匹")) );

    }


    public void tapBackBtn() {
        if ((noTapFlg == true) || (nextOKFlg == true) || (addOKFlg == true) || FDManager.nowFadeFlg) { return; }
        noTapFlg = true;
        SoundManager.Instance.PlaySE(0);

        // TAPSTARTかRESULTで分岐
        if ( CommonItem.rankSeniKbn == 0 ) {
            // rankSeniKbn 0 returns to the title scene; any other value goes to the result scene.
            FDManager.nextScene(FDManager.sceneid.title);
        }
        else {
            FDManager.nextScene(FDManager.sceneid.result);
        }
    }


    // ユーザーネームのHTTP処理
    private IEnumerator HttpUpdUserName(string url) {
        var www = new WWW(url);
        yield return StartCoroutine(CheckTimeOut(www, 10));

        // A network error shows the failed panel and arms the one-click dismissal in Update.
        if (www.error != null) {
            // ネットワークに繋がらない
            Debug.Log("ユーザー名更新失敗");

            SlideIn(failedPanel);
            addOKFlg = false;
            nextOKFlg = true;

        } else if (www.isDone) {
            // 通信が終わった
            string[] responses = www.text.Split(',');
            // Only a first field of exactly "success" counts; any other reply is treated as a
            // failure.
            if (responses[0] == "success") {
                SlideIn(successPanel);
                                
                if (responses.Length > 1) {
                    // uidを更新する
                    PlayerPrefs.SetInt("RANKUID", int.Parse(responses[1]));
                }

                // 「規約に同意した」ことを保存
                PlayerPrefs.SetInt("POLICYOK", 1);
                // One save writes both the optional new id and the consent marker.
                PlayerPrefs.Save();

                addOKFlg = true;
                nextOKFlg = true;
                // Freezes the toggle during the 1.5-second delay before the scene change.
                chkTgl.enabled = false;
                // Invoked by method name, so renaming loadNext requires changing this string.
                Invoke("loadNext", 1.5f);

            } else {
                // ネットワーク処理エラー
                Debug.Log("ユーザー名更新失敗");

                SlideIn(failedPanel);
                addOKFlg = false;
                nextOKFlg = true;
            }
        }
    }


    private void loadNext() {
        // ランキング確認画面へ移動する
        FDManager.nextScene(FDManager.sceneid.rank);
    }


    private IEnumerator CheckTimeOut(WWW www, float timeout) {
        float requestTime = Time.time;

        // Checks once per frame. After 10 seconds it shows the failed panel, sets the flags and
        // stops waiting.
        while (!www.isDone) {
            if (Time.time - requestTime < timeout) {
                yield return null;
            } else {
                Debug.Log("TimeOut");

                SlideIn(failedPanel);
                addOKFlg = false;
                nextOKFlg = true;

                break;
            }
        }

        yield return null;
    }

    // UIパネルが現在位置に出現する
    public void SlideIn(GameObject obj) {
        StartCoroutine(StartSlidePanel(true, obj));
    }

    // UIパネルが現在位置から消える
    public void SlideOut(GameObject obj) {
        StartCoroutine(StartSlidePanel(false, obj));
    }

    // UIパネルを移動させるコルーチン
    private IEnumerator StartSlidePanel(bool isSlideIn, GameObject obj) {
        float startTime = Time.time;

        // Distance is taken from the panel's current position, so the final assignment always
        // lands on inPosition or outPosition.
        var startPos = obj.transform.localPosition;
        Vector3 moveDistance;
        if (isSlideIn) {
            // パネルを現在位置へ
            moveDistance = inPosition - startPos;
        } else {
            // パネルを消す方向へ
            moveDistance = outPosition - startPos;
        }

        // With duration 0.4, at 0.1 s the curve is evaluated at 0.25, which moves the panel a
        // quarter of the way on the default curve.
        while (Time.time - startTime < duration) {
            obj.transform.localPosition = startPos + moveDistance * animCurve.Evaluate((Time.time - startTime) / duration);
            yield return 0;
        }

        // 最後に必ず目標位置へ移動する
        obj.transform.localPosition = startPos + moveDistance;
    }
}
