/*
 * Drives the packing screen, with an options list of items the player can take and a backpack list
 * of packed items, plus a row of bag icons. Two modes exist: a read-only backpack view opened by
 * the small inventory button, and a full packing mode in which items can be taken or removed and
 * bags switched. Refill rebuilds both lists from the player's inventory state, while Show and Hide
 * fade the panel with a FloatTween advanced in Update and hook RTAnimator transitions to it. Story
 * progression happens by passing divert strings to gameState.AdvanceStory. Serialize saves and
 * restores the mode, diverts and current bag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class PackingPanel : MonoSingleton<PackingPanel>
{
	/// <summary>
	/// True gives the read-only backpack view, and false gives full packing mode, where item
	/// buttons act and other bags can be chosen.
	/// </summary>
	bool inventoryButtonOpensBackpackOnly = true;
	[HideInInspector]
	public string divertOnStart;
	[HideInInspector]
	public string divertOnEnd;
	[HideInInspector]
	public string divertOnTake;
	[HideInInspector]
	public string divertOnRemove;
	[HideInInspector]
	public Dictionary<string, string> divertOnBagChange = new Dictionary<string, string>();
	[HideInInspector]
	public bool replaceOnly;
	[HideInInspector]
	public int backpackItemCountLimit = 10;

	RectTransform optionsTransform;
	RectTransform backpackTransform;
	public LayoutGroup options;
	public HeaderWidget optionsHeader;
	public bool useSingleHeader = true;
	public bool useCategoryDivider = true;
	[Space]
	public LayoutGroup backpack;
	public HeaderWidget backpackHeader;
	[Space]
	public CanvasGroup canvasGroup;
	public CanvasGroup optionsCanvasGroup;
	public CanvasGroup backpackCanvasGroup;
	public CanvasGroup buttonsCanvasGroup;
	[HideInInspector]
	public string singleHeader = "I COULD TAKE...";
	[HideInInspector]
	public string bagHeader = "";
	[Space]
	public GameObject categorySpacePrefab;
	Image backpackBkg;
	Image backpackFill;

	[HideInInspector]
	public InventoryBag currentInventoryBag;

	public InventoryButton smallInventoryButton;
	public InventoryButton exitButton;

	public Sprite takeIcon;
	public Sprite removeIcon;
	public LayoutGroup buttons;

	public bool IsVisible => inventoryVisible;

	public void Serialize(Serializer s)
	{
		s.BeginGroup("PackingPanel");
		s.Serialize("inventoryButtonOpensBackpackOnly", ref inventoryButtonOpensBackpackOnly);
		s.Serialize("divertOnStart", ref divertOnStart);
		s.Serialize("divertOnEnd", ref divertOnEnd);
		s.Serialize("divertOnTake", ref divertOnTake);
		s.Serialize("divertOnRemove", ref divertOnRemove);
		s.Serialize("replaceOnly", ref replaceOnly);
		s.Serialize("divertOnBagChange", ref divertOnBagChange);
		s.Serialize("backpackItemCountLimit", ref backpackItemCountLimit);
		s.Serialize("inventoryVisible", ref inventoryVisible);
		s.Serialize("inventoryButtonEnabled", ref inventoryButtonEnabled);
		s.Serialize("singleHeader", ref singleHeader);
		s.Serialize("bagHeader", ref bagHeader);

		// The bag is stored by name. On load a non-empty name is resolved through
		// SetInventoryBagType, which also resets the backpack size and icon.
		var bagTypeString = currentInventoryBag != null ? currentInventoryBag.name : "";
		s.Serialize("currentInventoryBagType", ref bagTypeString);
		if (s.IsLoading)
		{
			if (bagTypeString != "")
				SetInventoryBagType(bagTypeString);
			UpdateInventoryButtonVisibility();
		}

		s.EndGroup();
	}

	/// <summary>
	/// The rect transforms must be cached here before any Refill. Hide(true) forces the hidden
	/// state even though inventoryVisible starts false.
	/// </summary>
	void Start()
	{
		divertOnStart = "";
		divertOnTake = "";
		divertOnRemove = "";
		optionsTransform = options.GetComponent<RectTransform>();
		backpackTransform = backpack.GetComponent<RectTransform>();
		Hide(true);

		alphaTween.OnChange += alphaTween_OnChange;
	}

	void alphaTween_OnChange(float t)
	{
		canvasGroup.alpha = t;
		// The options pane follows the fade only in full mode, or while fading out with options
		// still showing, as happens when full mode was turned off while visible. It is deactivated
		// once its alpha reaches 0.
		if (!inventoryButtonOpensBackpackOnly || (alphaTween.targetValue == 0 && optionsCanvasGroup.alpha > 0))
		{
			optionsCanvasGroup.alpha = t;
			optionsCanvasGroup.gameObject.SetActive(t > 0);
		}
	}

	public void Reset()
	{
		inventoryButtonOpensBackpackOnly = true;
		Hide(true);
		EnableInventoryButton(false);
		EnableFullInventory(false);
		divertOnBagChange.Clear();
	}

	public void TryToSetInventoryBagType(string type)
	{
		// we try to complete a "@newbag-change" divert command.
		// it will fail if we don't have any available divert commands that changes to the bag of this type.
		MonoSingleton<Main>.Instance.gameState.AdvanceStory(divertOnBagChange[type]);
	}

	/// <summary>
	/// Reselecting the current bag only refreshes size, icon and lists. A new name is looked up in
	/// inventoryBagTypes, and if none matches, currentInventoryBag keeps its previous value. The
	/// animated swap runs only while the panel has any alpha.
	/// </summary>
	public void SetInventoryBagType(string type)
	{
		if (currentInventoryBag != null && currentInventoryBag.name == type)
		{
			// let's refresh just to make sure the data is up to date, then quit.
			MonoSingleton<Player>.Instance.playerState.maxBackpackSize = currentInventoryBag.size;
			smallInventoryButton.SetIcon(currentInventoryBag.icon_small);
			Refill();
			return;
		}

		foreach (var bagType in MonoSingleton<Main>.Instance.gameState.inventoryBagTypes)
		{
			if (bagType.name == type)
			{
				currentInventoryBag = bagType;
				break;
			}
		}

		MonoSingleton<Player>.Instance.playerState.maxBackpackSize = currentInventoryBag.size;
		smallInventoryButton.SetIcon(currentInventoryBag.icon_small);

		if (canvasGroup.alpha > 0)
		{
			StartCoroutine(SetInventoryBagType_());
		}
	}

	/// <summary>
	/// The 0.5 s wait lets the hide animations finish before the lists are rebuilt under them.
	/// </summary>
	IEnumerator SetInventoryBagType_()
	{
		RTAnimator.Animate(buttonsCanvasGroup.gameObject, "hide");
		RTAnimator.Animate(backpackCanvasGroup.gameObject, "hide");
		yield return new WaitForSeconds(.5f);
		Refill();
		RTAnimator.Animate(backpackCanvasGroup.gameObject, "show");
		ShowButtons();
	}

	/// <summary>
	/// The small button appears only in backpack-only mode, while the panel is hidden and the
	/// button is enabled. Full mode always hides it.
	/// </summary>
	void UpdateInventoryButtonVisibility()
	{
		if (inventoryButtonOpensBackpackOnly)
		{
			if (!inventoryVisible && inventoryButtonEnabled)
			{
				smallInventoryButton.Show();
				smallInventoryButton.SetInteractable(true);
			}
			else
			{
				smallInventoryButton.Hide();
			}
		}
		else
		{
			smallInventoryButton.Hide();
		}
	}

	public void EnableInventoryButton(bool en)
	{
		inventoryButtonEnabled = en;
		UpdateInventoryButtonVisibility();
	}

	/// <summary>
	/// While visible, the panel is closed and reopened to rebuild in the new mode. This works
	/// because Hide clears inventoryVisible, so Show's guard passes.
	/// </summary>
	public void EnableFullInventory(bool en)
	{
		inventoryButtonOpensBackpackOnly = !en;

		if (inventoryVisible)
		{
			Hide(false);
			Show();
		}

		UpdateInventoryButtonVisibility();
	}

	public void OnInventoryButtonPressed()
	{
		if (inventoryButtonOpensBackpackOnly)
		{
			Show();
		}
		else
		{
			PlayStartDivert();
		}
	}

	/// <summary>
	/// MakeChoice(null) runs before advancing the story into the start divert.
	/// </summary>
	public void PlayStartDivert()
	{
		if (divertOnStart != "")
		{
			MonoSingleton<Main>.Instance.gameState.MakeChoice(null);
			MonoSingleton<Main>.Instance.gameState.AdvanceStory(divertOnStart);
		}
	}

	public void PlayTakeDivert()
	{
		if (divertOnTake != "")
		{
			Debug.Log("Playing take-divert: " + divertOnTake);
			MonoSingleton<Main>.Instance.gameState.AdvanceStory(divertOnTake);
		}
	}

	public void PlayRemoveDivert()
	{
		if (divertOnRemove != "")
		{
			Debug.Log("Playing remove-divert: " + divertOnRemove);
			MonoSingleton<Main>.Instance.gameState.AdvanceStory(divertOnRemove);
		}
	}

	/// <summary>
	/// Unlike the other diverts, this one is advanced even when empty.
	/// </summary>
	public void PlayEndDivert()
	{
		Debug.Log("Playing end-divert (should lead to choices): " + divertOnEnd);
		MonoSingleton<Main>.Instance.gameState.AdvanceStory(divertOnEnd);
	}

	FloatTween alphaTween = new FloatTween();
	bool inventoryVisible;
	bool inventoryButtonEnabled;

	/// <summary>
	/// When set, headers and items all go into the backpack pane instead of the options pane, and
	/// headers and bag icon are dimmed.
	/// </summary>
	bool showInSinglePane;
	
	/// <summary>
	/// Alpha for headers and the bag icon when the panel is not interactive (backpack-only or
	/// single-pane).
	/// </summary>
	const float disabledAlpha = 0.65f;

	/// <summary>
	/// Only the first call while hidden does anything. The options pane takes input only in full
	/// mode. The lists are rebuilt before the fade starts.
	/// </summary>
	public void Show(bool singlePane = false)
	{
		if (inventoryVisible) return;

		inventoryVisible = true;

		showInSinglePane = singlePane;

		canvasGroup.blocksRaycasts = canvasGroup.interactable = true;
		if (!inventoryButtonOpensBackpackOnly)
			optionsCanvasGroup.blocksRaycasts = optionsCanvasGroup.interactable = true;

		exitButton.gameObject.SetActive(inventoryButtonOpensBackpackOnly);
		UpdateInventoryButtonVisibility();

		Refill();
		StartCoroutine(Show_());
	}

	IEnumerator Show_()
	{
		alphaTween.Tween(canvasGroup.alpha, 1f, .5f);
		if (inventoryButtonOpensBackpackOnly)
		{
			RTAnimator.Animate(backpackCanvasGroup.gameObject, "show");
		}
		else
		{
			// In full mode the backpack animates in after the 0.5 s panel fade rather than
			// together with it.
			yield return new WaitForSeconds(.5f);
			RTAnimator.Animate(backpackCanvasGroup.gameObject, "show");
		}

		ShowButtons();
	}

	/// <summary>
	/// Clears the row, then adds the current bag as a non-clickable icon whose fill shows how full
	/// the backpack is. Other bags are added as clickable buttons only in full mode and only when
	/// listed in availableBags.
	/// </summary>
	void ShowButtons()
	{
		for (int i = buttons.transform.childCount - 1; i >= 0; i--)
		{
			Destroy(buttons.transform.GetChild(i).gameObject);
		}

		foreach (var bag in MonoSingleton<Main>.Instance.gameState.inventoryBagTypes)
		{
			if (bag == currentInventoryBag)
			{
				backpackBkg = Instantiate(MonoSingleton<Prefabs>.Instance.inventoryIconPrefab);
				backpackFill = backpackBkg.transform.Find("icon_fill").GetComponent<Image>();

				backpackBkg.sprite = bag.icon;
				backpackBkg.color = backpackBkg.color.setAlpha(inventoryButtonOpensBackpackOnly || showInSinglePane ? disabledAlpha : 1f);
				backpackFill.sprite = bag.icon;
				backpackFill.fillAmount = MonoSingleton<Player>.Instance.playerState.GetBackpackFillFraction();


				backpackBkg.transform.SetParent(buttons.transform, false);
			}
			else
			{
				if (!inventoryButtonOpensBackpackOnly)
					if (MonoSingleton<Main>.Instance.gameState.availableBags.Contains(bag.name))
					{
						var button = Instantiate(MonoSingleton<Prefabs>.Instance.inventoryButtonPrefab);
						button.SetIcon(bag.icon_small);
						// The C# foreach variable is fresh per iteration, so each listener keeps
						// its own bag name.
						button.GetComponent<Button>().onClick.AddListener(() =>
						{
							TryToSetInventoryBagType(bag.name);
						});
						button.transform.SetParent(buttons.transform, false);
					}
			}
		}

		if (inventoryButtonOpensBackpackOnly)
		{
			exitButton.Show();
		}

		for (int i = 0; i < buttons.transform.childCount; i++)
		{
			var b = buttons.transform.GetChild(i).GetComponent<InventoryButton>();
			if (b)
				b.Show();
		}

		RTAnimator.Animate(buttonsCanvasGroup.gameObject, "show");
	}

	/// <summary>
	/// Item objects are named by item id in Refill, which is how the child is found. Keyboard
	/// navigation selects it only while the panel is visible and the item's button is interactable.
	/// </summary>
	public void FocusOn(bool inBackpack, string itemId)
	{
		var parent = inBackpack ? backpackTransform : optionsTransform;

		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			var child = parent.GetChild(i);
			if (child.name == itemId)
			{
				var scrollRect = parent.GetComponentInParent<ScrollRect>();
				if (scrollRect)
					FocusOn(scrollRect, (RectTransform) child);

				if (WanderlustPlatform.keyboardControl && IsVisible && child.GetComponentInChildren<Button>().interactable)
				{
					KeyboardNavigationManager.Instance.OnInventoryItemSelected(child.gameObject);
				}

				return;
			}
		}
	}

	void FocusOn(ScrollRect sr, RectTransform rt)
	{
		// Stopping coroutines on the ScrollRect cancels any scroll still running from an earlier
		// focus request.
		sr.StopAllCoroutines();
		sr.StartCoroutine(FocusOn_(sr, rt));
	}

	System.Collections.IEnumerator FocusOn_(ScrollRect sr, RectTransform rt)
	{
		// Waits one frame so the layout has positioned newly created items before their offsets
		// are read.
		yield return null;

		if (sr == null || sr.content == null || sr.viewport == null || rt == null)
			yield break;

		var pos = sr.content.anchoredPosition.y;
		// targetPos is the largest item offset at which the whole item still fits in view. With
		// content at 100, a viewport of 400 and an item of 50, it is 450.
		var targetPos = pos + sr.viewport.GetHeight() - rt.GetHeight();

		var startPos = pos;
		var destPos = startPos;


		var targetY = -rt.anchoredPosition.y;

		if (pos <= targetY && targetY <= targetPos)
			yield break;

		// Items above the view are scrolled to the top edge. Items below are scrolled so their
		// bottom meets the viewport bottom: an item at 500 gives 500-400+50 = 150.
		if (targetY < pos)
			destPos = targetY;
		else
			destPos = targetY - sr.viewport.GetHeight() + rt.GetHeight();

		FloatTween ft = new FloatTween(startPos, destPos, .5f);

		while (ft.tweening)
		{
			float t = ft.Loop();
            // The final frame snaps to destPos so the tween's last sample cannot leave the content
            // short of its target.
            sr.content.anchoredPosition = new Vector2(0, ft.tweening ? t : destPos);
			yield return null;
		}
	}

	/// <summary>
	/// Rebuilds both panes from scratch: bag header, backpack items, the single or per-category
	/// headers, then each category's items in the options pane (or the backpack pane when
	/// single-pane).
	/// </summary>
	public void Refill()
	{
		for (int i = optionsTransform.childCount - 1; i >= 0; i--)
		{
			optionsTransform.GetChild(i).gameObject.DestroyAndChangeName();
		}

		for (int i = backpackTransform.childCount - 1; i >= 0; i--)
		{
			backpackTransform.GetChild(i).gameObject.DestroyAndChangeName();
		}

		if (backpackHeader)
			backpackHeader.gameObject.SetActive(false);
		if (optionsHeader)
			optionsHeader.gameObject.SetActive(false);


		// backpack header
		if (bagHeader != "")
		{
			// The prefab copy is used only when no backpackHeader is assigned. The assigned header
			// is just reactivated, since it is not among the destroyed children.
			var header = backpackHeader ?? Instantiate(MonoSingleton<Prefabs>.Instance.inventoryHeaderPrefab);
			if (header != backpackHeader)
				header.transform.SetParent(backpackTransform, false);
			else
				header.gameObject.SetActive(true);
			header.text = bagHeader;
			header.setAlpha(inventoryButtonOpensBackpackOnly || showInSinglePane ? disabledAlpha : 1f);
			header.transform.Find("line").gameObject.SetActive(false);
		}

		foreach (var id in MonoSingleton<Player>.Instance.playerState.backpackList)
		{
			var bkgItem = Instantiate(MonoSingleton<Prefabs>.Instance.inventoryItemPrefab);
			var item = MonoSingleton<Player>.Instance.playerState.inventoryList.Find(j => j.id == id);

			bkgItem.transform.SetParent(backpackTransform, false);
			bkgItem.name = id;

			bkgItem.Name = item.name;
			bkgItem.Icon = removeIcon;

			// Removal is offered only in full mode, for items that are not required, not extra
			// descriptions, not inactive, and not while replaceOnly is set.
			bool removeButton = !inventoryButtonOpensBackpackOnly && !item.required && !item.extraDescription && !item.inactive && !replaceOnly;
			bkgItem.SetButton(removeButton);

			if (removeButton)
				bkgItem.Action = () =>
				{
					MonoSingleton<Player>.Instance.playerState.RemoveItem(item.id, true);
					MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent("event:/UI/packing-remove");
				};
		}

		// single header
		if (useSingleHeader)
		{
			HeaderWidget header;
			if (!showInSinglePane && optionsHeader)
				header = optionsHeader;
			else
			{
				header = Instantiate(MonoSingleton<Prefabs>.Instance.inventoryHeaderPrefab);
				header.transform.SetParent(showInSinglePane ? backpackTransform : optionsTransform, false);
			}

			header.gameObject.SetActive(true);

			header.text = singleHeader;
			header.setAlpha(inventoryButtonOpensBackpackOnly || showInSinglePane ? disabledAlpha : 1f);
		}

		// Stays true until the first item is listed in any category, so no divider is placed above
		// the very first item.
		var isTopOfCategory = true;

		foreach (var category in MonoSingleton<Player>.Instance.playerState.inventoryCategories)
		{
			bool categoryHeaderVisible = false;

			foreach (var item in MonoSingleton<Player>.Instance.playerState.inventoryList.Where(i => i.categoryId == category.id).ToList())
			{
				bool inBackpack = MonoSingleton<Player>.Instance.playerState.backpackList.Contains(item.id);

				// With replaceOnly, packed items are listed here too, highlighted but without a
				// take button, because the take condition below still excludes items in the
				// backpack.
				if ((!inBackpack || replaceOnly) && (!item.extraDescription))
				{
					if (!categoryHeaderVisible && !useSingleHeader)
					{
						var header = Instantiate(MonoSingleton<Prefabs>.Instance.inventoryHeaderPrefab);
						header.transform.SetParent(showInSinglePane ? backpackTransform : optionsTransform,
							false);
						header.text = category.name;
						header.setAlpha(inventoryButtonOpensBackpackOnly || showInSinglePane ? disabledAlpha : 1f);
						categoryHeaderVisible = true;
						isTopOfCategory = false;
					}

					var bkgItem = Instantiate(MonoSingleton<Prefabs>.Instance.inventoryItemPrefab);
					bkgItem.name = item.id;

					bkgItem.Name = item.name;
					bkgItem.Icon = takeIcon;

					if (inBackpack)
					{
						bkgItem.button.showExtraTargetGraphicsOnlyOnMouseover = false;
						bkgItem.button.extraTargetGraphics[0].enabled = true;
					}

					// categoryHeaderVisible is reused to mean that this category's first item
					// already got its divider, so only that item receives the spacer or its
					// 30-unit top padding.
					if ((!categoryHeaderVisible /* was not just displayed */) && useSingleHeader &&
					    useCategoryDivider)
					{
						if (!isTopOfCategory)
						{
							// create a category space prefab object, or add a padding from the layout 
							if (categorySpacePrefab != null)
								Instantiate(categorySpacePrefab, showInSinglePane ? backpackTransform : optionsTransform, false);
							else
								bkgItem.GetComponent<LayoutGroup>().padding.top = 30;
						}

						isTopOfCategory = false;
						categoryHeaderVisible = true;
					}

					if ((!item.inactive) && !inBackpack && !inventoryButtonOpensBackpackOnly)
					{
						bkgItem.SetButton(true);
						bkgItem.Action = () =>
						{
							// When TakeItem returns false, the bag icon pulses to 1.2 scale and
							// back over two 0.1 s steps.
							if (!MonoSingleton<Player>.Instance.playerState.TakeItem(item.id, true))
							{
								var layout = backpackBkg.GetComponent<SLayout>();
								layout.Animate(.1f, () => { layout.scale = 1.2f; }, () => { layout.Animate(.1f, () => { layout.scale = 1f; }); });
							}
							else
							{
								MonoSingleton<Main>.Instance.AudioPlayer.PlayFModEvent("event:/UI/packing-take");
							}
						};
					}
					else bkgItem.SetButton(false);

					bkgItem.transform.SetParent(showInSinglePane ? backpackTransform : optionsTransform, false);
				}
			}
		}

		// Refreshes the fill for a bag icon built earlier by ShowButtons.
		if (backpackFill != null)
		{
			backpackFill.fillAmount = MonoSingleton<Player>.Instance.playerState.GetBackpackFillFraction();
		}
	}

	/// <summary>
	/// The immediate path also runs when already hidden, which Start and Reset rely on to zero
	/// every alpha and clear the bag row. In both paths input is disabled at once, not after the
	/// fade.
	/// </summary>
	public void Hide(bool immediate = false)
	{
		if (!inventoryVisible && !immediate) return;

		inventoryVisible = false;
		UpdateInventoryButtonVisibility();
		if (!immediate)
		{
			alphaTween.Tween(canvasGroup.alpha, 0f, .5f);
			RTAnimator.Animate(backpackCanvasGroup.gameObject, "hide");
			StartCoroutine(Hide_());
		}
		else
		{
			canvasGroup.alpha = 0f;
			optionsCanvasGroup.alpha = 0f;
			backpackCanvasGroup.alpha = 0f;
			for (int i = buttons.transform.childCount - 1; i >= 0; i--)
			{
				Destroy(buttons.transform.GetChild(i).gameObject);
			}
		}


		canvasGroup.blocksRaycasts = canvasGroup.interactable = false;
		optionsCanvasGroup.blocksRaycasts = optionsCanvasGroup.interactable = false;
	}

	System.Collections.IEnumerator Hide_()
	{
		// Waits slightly longer than the 0.5 s fade before removing the bag icons.
		yield return new WaitForSeconds(.6f);

		for (int i = buttons.transform.childCount - 1; i >= 0; i--)
		{
			Destroy(buttons.transform.GetChild(i).gameObject);
		}
	}

	void Update()
	{
		// Recomputed every frame, so the panel stops taking input whenever story typing is
		// forbidden.
		canvasGroup.interactable = inventoryVisible && !MonoSingleton<Main>.Instance.gameState.storyLayout.contentManager.typingForbidden;

		// The fade only advances when Loop is called here.
		if (alphaTween.tweening)
			alphaTween.Loop();

		// The keyboard toggle works only in backpack-only mode, and opening also requires the
		// small button to be interactable.
		if (WanderlustInput.InventoryButtonPressed && inventoryButtonOpensBackpackOnly)
		{
			if (inventoryVisible)
				Hide();
			else if (smallInventoryButton.canInteract)
			{
				Show();
			}
		}
	}
}
