/*
 * Each subclass T gets its own cached Instance, found with FindObjectOfType on first use and again
 * after the cached object is destroyed.
 */
using UnityEngine;

/// <summary>
/// シーン上に1つだけ置くMonoBehaviourの基底クラス。
/// Instanceで生きているインスタンスを返す。
/// </summary>
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // 未取得、または破棄済み(破棄されたObjectはnullと等しい)なら探し直す
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
