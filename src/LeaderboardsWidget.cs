/*
 * Fills a leaderboard from a fixed set of named entries with set scores plus the player's best
 * score for the chosen mode, sorted from highest to lowest. The first row reuses the template
 * labels, and each later row clones them and moves SpacingY further down. Awake gives the
 * templates a scale animation, and each clone carries a copy of it, which AddRecord staggers by
 * row.
 */
using System;
using UnityEngine;

public class LeaderboardsWidget : MonoBehaviour {
	public SpriteText UserText;
	public SpriteText ScoreText;

	public float SpacingY = 7.7f;

	/// <summary>
	/// Loaded in Populate; AddRecord uses it to filter names, so Populate must run before any
	/// direct AddRecord call.
	/// </summary>
	SpriteFont _font;
	
	private int _recordsCount = 0;

	void Awake()
	{
		// Added before any clone exists so every cloned row has a UIAnimationScale for AddRecord
		// to set its delay.
		UserText.gameObject.AddComponent<UIAnimationScale>().Setup(1.3f, 1f, 0f, 0.3f, EZAnimation.EASING_TYPE.BackIn);
		ScoreText.gameObject.AddComponent<UIAnimationScale>().Setup(1.3f, 1f, 0f, 0.3f, EZAnimation.EASING_TYPE.BackIn);
	}
	
	public void Populate(Leaderboards.LeaderboardType type)
	{
		// Survival1 uses the gates best score; every other leaderboard type uses the arena best
		// score.
		int myBestScore = type == Leaderboards.LeaderboardType.Survival1 ? Singleton.PlayerData.PlayerStatistics.GetSurvivalGatesBestScore() : Singleton.PlayerData.PlayerStatistics.GetSurvivalArenaBestScore();
		
		// The user label's font name is passed through the asset mapper, with itself as fallback,
		// to find the font used to filter names.
		_font = FontStore.GetFont(Zenmetor.AssetMapping.AssetMapper.Instance.MapObjectOrDefault<TextAsset>(UserText.font, UserText.font));

		var records = new RecordInfo[]
	    {
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Vortex"),         	 	21840, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("K.Stone"),  	 	 	19840, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Drizzle"), 	 	 	17880, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Pike"),       	 	15630, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Tinker"),        		7100, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("ZZephyr"),          	4080, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Sam"),      	  	2020, false),
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Felix"),           	1580, false),
		
	    	new RecordInfo(Zenmetor.Localization.Strings.GetString("Your score"),    myBestScore, true)
	    };
		

		Debug.Log(Zenmetor.Localization.Strings.GetString("Sam").Length);

	    // The comparer sorts by descending score; Array.Sort is not stable, so equal scores may
	    // land in either order. Example: a best score of 10000 puts the player fifth, between
	    // 15630 and 7100.
	    Array.Sort(records, delegate(RecordInfo x, RecordInfo y) { return y.Score - x.Score; });
		
		for(int i = 0; i < records.Length; ++i)
		{
			AddRecord(i + 1, records[i].UserName, records[i].Score, records[i].IsLocalUser);
		}
	}
	
	public void AddRecord(int rank, string userName, int score, bool localPlayer)
	{
		var userLabel = UserText;
		var scoreLabel = ScoreText;
		
		// The first record writes into the templates themselves; later records get clones shifted
		// down by _recordsCount * SpacingY.
		if(_recordsCount > 0)
		{
			GameObject go = UnityEngine.Object.Instantiate(UserText.gameObject) as GameObject;
			userLabel = go.GetComponent<SpriteText>();
			userLabel.isClone = true;
			userLabel.transform.parent = UserText.transform.parent;
			userLabel.transform.localPosition = UserText.transform.localPosition;
			userLabel.transform.Translate(0, -_recordsCount * SpacingY, 0);
			userLabel.Text = string.Empty;
	
			go = UnityEngine.Object.Instantiate(ScoreText.gameObject) as GameObject;
			scoreLabel = go.GetComponent<SpriteText>();
			scoreLabel.isClone = true;
			scoreLabel.transform.parent = ScoreText.transform.parent;
			scoreLabel.transform.localPosition = ScoreText.transform.localPosition;
			scoreLabel.transform.Translate(0, -_recordsCount * SpacingY, 0);
			scoreLabel.Text = string.Empty;
		}
		
		// Characters the font cannot draw are removed first, and a name left null, empty or only
		// whitespace shows as "???".
		if(userName != null)
			userName = _font.RemoveUnsupportedCharacters(userName);
		
		if(userName == null || userName == string.Empty || userName.Trim().Length == 0)
			userName = "???"; 
		
		// A rank of 0 or less drops the rank prefix; the local player's name and score are yellow,
		// other rows are white.
		string sRank = rank > 0 ? GUIUtils.ColorYellowTitle + rank.ToString() + "." : string.Empty;
		userLabel.Text = sRank + (localPlayer ? GUIUtils.ColorYellowTitle : Color.white) + userName;
		scoreLabel.Text = (localPlayer ? GUIUtils.ColorYellowTitle : Color.white) + score.ToString();
		
		// Rows scale in 0.1 s apart after a 0.2 s lead, so the fourth row (_recordsCount 3) starts
		// at 0.5 s.
		userLabel.gameObject.GetComponent<UIAnimationScale>().Delay = _recordsCount * 0.1f + 0.2f;
		scoreLabel.gameObject.GetComponent<UIAnimationScale>().Delay = _recordsCount * 0.1f + 0.2f;
		
		++_recordsCount;
	}
	
	private struct RecordInfo
	{
	    public string UserName;
	    public int Score;
		public bool IsLocalUser;
	    
	    public RecordInfo(string userName, int score, bool isLocal)
	    {
	        this.UserName = userName;
	        this.Score = score;
			this.IsLocalUser = isLocal;
	    }
	}
}
