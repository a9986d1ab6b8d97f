using System;

/// <summary>
/// イベント1つ分の処理を保持するノード
/// </summary>
public class EventNode {

	//実行する処理
	private Action eventAction;

	//第2引数は呼び出し側では常にfalseで、処理には使わない
	public EventNode (Action action, bool flag) {
		eventAction = action;
	}

	/// <summary>
	/// イベントを実行する
	/// </summary>
	public void ExecuteEvent () {
		if(eventAction != null) {
			eventAction();
		}
	}
}
