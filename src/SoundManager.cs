/*
 * Awake stores this component as the static Instance and adds the AudioSource that plays effects
 * by index into seClips.
 */
using UnityEngine;

// 効果音管理
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public AudioClip[] seClips;
    private AudioSource audioSource;

    void Awake () {
        Instance = this;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    // 効果音を鳴らす
    public void PlaySE(int no) {
        audioSource.PlayOneShot(seClips[no]);
    }
}
