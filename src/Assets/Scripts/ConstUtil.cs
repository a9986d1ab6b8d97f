public static class ConstUtil {
	public static class SaveSlot {
		public const int MAX_SLOT = 8;
	}

	public static class Game {
		public const string DB_NAME = "game.db";
		public const string ORIGIN_DB_NAME = "origin.db";
		public const string APP_TITLE = "7年後で待ってる";
		// The version, the store pages and the mail address are not known: placeholders (see README)
		public const string APP_VER = "1.0.0";
		public const string APP_IOS_URL = "https://example.com/ios";
		public const string APP_ARD_URL = "https://example.com/android";
		public const string APP_IOS_MARKET_URL = "https://example.com/ios/review";
		public const string APP_ARD_MARKET_URL = "https://example.com/android/review";
		public const string PRODUCT_MAIL = "mailto:support@example.com";
	}

	public static class DB {
		// GameState テーブルの id
		public enum GAME_STATE {
			GAME_CLEAR = 0,
			COIN = 1,
			REVIEW = 2,
		}
	}
}
