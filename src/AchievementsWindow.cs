/*
 * Lists either achievement plates or statistics plates in one scroll list. A pair of toggle
 * buttons switches between the two pages, and each button hides itself and shows the other. Each
 * switch clears the scroll list and both tracking lists, then refills them with freshly
 * instantiated plates, each wrapped in a list-item container. Every frame, each active plate is
 * scaled and faded by its vertical distance from the centre, so rows shrink and dim towards the
 * edges. A static flag, set at the end of Start and cleared in OnDestroy, reports whether a window
 * currently exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AchievementsWindow : UIWindow
{
	/// <summary>
	/// Subtracted from the screen height in Start, both when sizing Back and when centring
	/// Background vertically in the remaining space.
	/// </summary>
	const float topOffset = 18.5f;

	public UIExpandSprite Back;
	public UIButton LeaderboardsButton;
	public UIButton StatisticsButton;
	public UIButton AchievementsButton;
	public UISingleSprite Background;
	public SpriteText TitleText;
	public UIScrollList List;
	public UIPressableButton ChallengeButton;

	/// <summary>
	/// Plates are tracked apart from the scroll list so the per-frame effect can reach their
	/// SetAlpha; both lists are cleared together with the scroll list on every page switch.
	/// </summary>
	private List<AchievementPlate> _items = new List<AchievementPlate>();
	private List<StatisticsPlate> _stats = new List<StatisticsPlate>();

	public float ScaleFrom = 1.0f;
	public float ScaleTo = 0.5f;
	/// <summary>
	/// Exponent applied to the normalised distance before interpolating, so larger values keep rows
	/// near full size longer; at half the distance to the edge, 0.5^3.5 ≈ 0.088 gives a scale of
	/// about 0.956.
	/// </summary>
	public float ScaleFactor = 3.5f;

	public float AlphaFrom = 1.0f;
	public float AlphaTo = 0.0f;
	public float AlphaFactor = 1.5f;

	private static bool _isOpened = false;

	protected override void Awake()
	{
		_position = new Vector2(0.0f, -9.25f);
		base.Awake();
		TexturesReplacer.ReplaceTexturesAccordingToQuality();
	}

	protected override void Start()
	{
		base.Start();

		Back.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight() - topOffset);
		Background.transform.localPosition = new Vector3(0, (GUIUtils.ScreenHeight()- topOffset - Background.height) * 0.5f, -0.5f);

		CommonGUI commonGui = GetComponentInChildren<CommonGUI>();
		commonGui.ShowGoals(false);
		commonGui.ShowBottomControls(true);

		GUIUtils.HookButton(commonGui.BackButton, Close);

		GUIUtils.HookButton(LeaderboardsButton, OnLeaderboardsButtonTap);
		GUIUtils.HookButton(StatisticsButton, OnStatisticsButtonTap);
		GUIUtils.HookButton(AchievementsButton, OnAchievementsButtonTap);

		// move buttons on one line
		Vector3 localPos = LeaderboardsButton.transform.localPosition;
		// Both buttons share one spot, and the tap handlers keep exactly one of them active at a
		// time.
		StatisticsButton.transform.localPosition = localPos;
		AchievementsButton.transform.localPosition = localPos;
		Destroy(LeaderboardsButton);

		ChallengeButton.gameObject.SetActiveRecursively(false);

		// Builds the achievements page first, which also sets the initial toggle button state.
		OnAchievementsButtonTap();

		// Passing true applies scale and alpha even to plates whose game objects are not active
		// yet.
		UpdateItemsScaleEffect(true);

		_isOpened = true;
	}

	protected override void OnDestroy()
	{
		_isOpened = false;
	}

	public static bool IsOpened
	{
		get { return _isOpened; }
	}

	void AddItem(AchievementPlate plate)
	{
		AddItem(plate.gameObject);
		_items.Add(plate);
	}

	void AddItem(StatisticsPlate plate)
	{
		AddItem(plate.gameObject);
		_stats.Add(plate);
	}

	/// <summary>
	/// Wraps the plate in a new container with the plate at its origin, measures the container's
	/// edges, appends it at index Count and then rescans its children.
	/// </summary>
	void AddItem(GameObject plate)
	{

		GameObject element = new GameObject("element");
		UIListItemContainer cont = element.AddComponent<UIListItemContainer>();
		
		plate.transform.parent = cont.transform;
		plate.transform.localPosition = Vector3.zero;
		cont.FindOuterEdges();
		
		Vector2 size = cont.BottomRightEdge;
		
		List.InsertItem(cont.gameObject.GetComponent(typeof(IUIListObject)) as IUIListObject, List.Count);
		cont.ScanChildren();
	}


	void Update()
	{
		UpdateItemsScaleEffect(false);

	}
	
	/// <summary>
	/// With all false, inactive plates are skipped, so only visible rows pay for the calculation
	/// each frame.
	/// </summary>
	void UpdateItemsScaleEffect(bool all)
	{
		foreach (var item in _items)
		{
			if (!item.gameObject.active && !all)
				continue;

			Transform tr = item.transform;
			
			// allows items to have their natural size if they are in scene center
			float scale = Mathf.Lerp(ScaleFrom, ScaleTo, Mathf.Pow(Mathf.Abs(tr.position.y / (List.viewableArea.y * 0.5f)), ScaleFactor));
			tr.localScale = new Vector3(scale, scale, scale);
			
			//alpha
			float alpha = Mathf.Lerp(AlphaFrom, AlphaTo, Mathf.Pow(Mathf.Abs(tr.position.y / (List.viewableArea.y * 0.5f)), AlphaFactor));
			item.SetAlpha(alpha);
		}

		// Statistics plates get the same scale and alpha formulas as achievement plates.
		foreach (var item in _stats)
		{
			if (!item.gameObject.active && !all)
				continue;
			
			Transform tr = item.transform;
			
			// allows items to have their natural size if they are in scene center
			float scale = Mathf.Lerp(ScaleFrom, ScaleTo, Mathf.Pow(Mathf.Abs(tr.position.y / (List.viewableArea.y * 0.5f)), ScaleFactor));
			tr.localScale = new Vector3(scale, scale, scale);
			
			//alpha
			float alpha = Mathf.Lerp(AlphaFrom, AlphaTo, Mathf.Pow(Mathf.Abs(tr.position.y / (List.viewableArea.y * 0.5f)), AlphaFactor));
			item.SetAlpha(alpha);
		}
	}

	void OnChallengeButtonTap()
	{
		if (Zenmetor.GameCenter.localUser.authenticated)
		{
			Zenmetor.GameCenter.ShowAchievementsUI();
		}
		else
		{
			Zenmetor.GameCenter.localUser.Authenticate(
				delegate(bool success)
				{
					
				}
				);
		}
	}

	void OnLeaderboardsButtonTap()
	{
	}

	void OnStatisticsButtonTap()
	{
		AchievementsButton.gameObject.active = true;
		StatisticsButton.gameObject.active = false;
		
		TitleText.Text = Zenmetor.Localization.Strings.GetString("Statistics");

		List.ClearList(true);
		_items.Clear();
		_stats.Clear();

		// One plate per public property of the statistics object; the title is looked up with the
		// declaring type name and the property name.
		System.Reflection.PropertyInfo[] info = Singleton.PlayerData.PlayerStatistics.GetType().GetProperties();

		foreach (var item in info)
		{
			GameObject go = Resources.Load("StatisticsPlate") as GameObject;
			StatisticsPlate cmp = (Instantiate(go) as GameObject).GetComponent<StatisticsPlate>();
			cmp.Init(Singleton.PlayerData.PlayerStatistics, item.Name, Zenmetor.Localization.Strings.GetParticularString(item.DeclaringType.Name, item.Name));
			AddItem(cmp);
		}

		// Scrolls to a fraction of the list; with 10 plates this is 0.2.
		List.ScrollListTo(2.0f / List.Count);
	}

	void OnAchievementsButtonTap()
	{
		StatisticsButton.gameObject.active = true;
		AchievementsButton.gameObject.active = false;
		
		TitleText.Text = Zenmetor.Localization.Strings.GetString("Achievements");

		List.ClearList(true);
		_items.Clear();
		_stats.Clear();

		// The prefab is loaded once and reused for every achievement.
		GameObject go = Resources.Load("AchievementPlate") as GameObject;
	
		foreach (var ad in Singleton.GameData.Achievements)
		{
			// Achievements the achievements service does not report as implemented get no plate.
			if (!Singleton.Achievements.IsImplemented(ad))
				continue;

			AchievementPlate cmp = (Instantiate(go) as GameObject).GetComponent<AchievementPlate>();
			cmp.Init(ad);
			AddItem(cmp);
		}

		List.ScrollListTo(1.0f / List.Count);
	}
}
