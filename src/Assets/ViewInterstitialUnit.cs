using System;

/// <summary>
/// 広告表示終了のフラグクラス
/// EventManager.MonitorAdInterstitialFlagがloopFlagの間フラグを見張る
/// </summary>
public class ViewInterstitialUnit {

	//見張りを続けるか
	public bool loopFlag = true;
	//広告が開いたか
	public bool _openedFlag;
	//広告が閉じたか
	public bool _closeFlag;

	//広告終了後に実行する処理
	private Action onEnd;

	//待ち秒数は見張る側(MonitorAdInterstitialFlag)が持つ
	public ViewInterstitialUnit (Action originOnEnd, float seconds) {
		onEnd = originOnEnd;
	}

	/// <summary>
	/// 広告が閉じた時
	/// </summary>
	public void HandleOnAdClosedForMainThread () {
		EndLoop();
	}

	/// <summary>
	/// 広告が開かないまま時間切れになった時
	/// </summary>
	public void HandleOnAdOpenedForMainThread () {
		EndLoop();
	}

	//見張りを終え、終了処理を一度だけ実行する
	private void EndLoop () {
		loopFlag = false;
		if(onEnd != null) {
			Action action = onEnd;
			onEnd = null;
			action();
		}
	}
}
