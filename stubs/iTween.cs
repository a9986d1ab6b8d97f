// Stand-in for iTween (a tween library from the asset store): MoveTo and ValueTo as linear tweens on
// the simulated clock; onupdate gets the value each frame, oncomplete is sent at the end (SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves and fades linearly whatever easetype says, unlike iTween, whose default ease is
/// easeOutExpo, and never reads keys such as delay or looptype.
/// </summary>
public class iTween : MonoBehaviour
{
    // 動作中のトゥイーンの引数
    public static List<Hashtable> tweens = new List<Hashtable>();

    private Hashtable args;
    private bool isMove;
    private bool isLocal;
    private bool finished;
    private Vector3 fromPosition, toPosition;
    private float fromValue, toValue;
    private float duration, startTime;

    // キーは小文字にそろえる
    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        // A trailing unpaired argument is silently dropped here, whereas iTween's Hash logs an
        // error and returns null for an odd count.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i].ToString().ToLower()] = args[i + 1];
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        // 同じオブジェクトの移動は新しいものに置き換える
        foreach (iTween old in target.GetComponents<iTween>())
        {
            if (old.isMove) old.End();
        }
        iTween tween = Begin(target, args);
        tween.isMove = true;
        tween.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
        tween.fromPosition = tween.isLocal ? target.transform.localPosition : target.transform.position;
        tween.toPosition = (Vector3)args["position"];
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween tween = Begin(target, args);
        tween.fromValue = Convert.ToSingle(args["from"]);
        tween.toValue = Convert.ToSingle(args["to"]);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) tween.End();
    }

    private static iTween Begin(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.args = args;
        tween.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.startTime = Time.time;
        tweens.Add(args);
        return tween;
    }

    private void End()
    {
        finished = true;
        tweens.Remove(args);
        Destroy(this);
    }

    void Update()
    {
        if (finished) return;
        float k = duration <= 0 ? 1f : Mathf.Clamp01((Time.time - startTime) / duration);
        if (isMove)
        {
            Vector3 p = fromPosition + (toPosition - fromPosition) * k;
            if (isLocal) transform.localPosition = p;
            else transform.position = p;
        }
        else if (args.ContainsKey("onupdate"))
        {
            GameObject updateTarget = args["onupdatetarget"] as GameObject ?? gameObject;
            updateTarget.SendMessage((string)args["onupdate"], fromValue + (toValue - fromValue) * k);
        }
        if (k < 1f) return;
        End();
        if (args.ContainsKey("oncomplete"))
        {
            GameObject completeTarget = args["oncompletetarget"] as GameObject ?? gameObject;
            completeTarget.SendMessage((string)args["oncomplete"]);
        }
    }
}
