/*
 * Only two static flags live here, which other code sets.
 */
using UnityEngine;

// ランキング一覧画面
public class RankListManager : MonoBehaviour
{
    public static bool noTapFlg;        // 一覧の処理中
    public static bool noNameInputFlg;  // 名前入力パネル表示中
}
