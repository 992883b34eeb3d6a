/*
 * Fades the screen to and from black, and a half-dark mask behind popups, each as a coroutine that
 * moves an alpha field linearly over fadeTime seconds of Time.time. The static methods reach the
 * component that Awake last stored. A fade-in clears nowFadeFlg when it ends, while a fade-out
 * loads the scene named by the sceneid value instead.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// 画面フェード管理
public class FDManager : MonoBehaviour
{
    public enum sceneid { title, result, rank }

    /// <summary>
    /// True while a scene fade runs; stays true after a fade-out until the next scene fades in.
    /// </summary>
    public static bool nowFadeFlg;
    /// <summary>
    /// Null until an FDManager wakes, so a static call before that throws NullReferenceException.
    /// </summary>
    private static FDManager instance;

    public float fadeTime = 0.5f;
    public float fadeAlpha;  // 画面全体の黒 (1で真っ黒)
    public float maskAlpha;  // ポップアップ背後の半透明マスク
    private const float halfAlpha = 0.5f;

    void Awake () {
        instance = this;
    }

    // 黒から画面をフェードインする
    public static void sceneFade() {
        instance.StartCoroutine(instance.FadeScene(1f, 0f, null));
    }

    // フェードアウトしてから次のシーンへ移動する
    public static void nextScene(sceneid id) {
        instance.StartCoroutine(instance.FadeScene(0f, 1f, id.ToString()));
    }

    // ポップアップ背後のマスクを出す
    public static void halfFadeIn() {
        instance.StartCoroutine(instance.Fade(instance.maskAlpha, halfAlpha, alpha => instance.maskAlpha = alpha));
    }

    // ポップアップ背後のマスクを消す
    public static void halfFadeOut() {
        instance.StartCoroutine(instance.Fade(instance.maskAlpha, 0f, alpha => instance.maskAlpha = alpha));
    }

    private IEnumerator FadeScene(float from, float to, string sceneName) {
        nowFadeFlg = true;
        yield return StartCoroutine(Fade(from, to, alpha => fadeAlpha = alpha));

        if (sceneName == null) {
            nowFadeFlg = false;
        } else {
            SceneManager.LoadScene(sceneName);
        }
    }

    // アルファ値を時間で変化させるコルーチン
    private IEnumerator Fade(float from, float to, Action<float> setAlpha) {
        float startTime = Time.time;

        while (Time.time - startTime < fadeTime) {
            // With fadeTime 0.5, a fade from 1 to 0 at 0.2 s gives 1 + (0 - 1) * 0.2 / 0.5 = 0.6.
            setAlpha(from + (to - from) * (Time.time - startTime) / fadeTime);
            yield return null;
        }

        // 最後に必ず目標値にする
        setAlpha(to);
    }
}
