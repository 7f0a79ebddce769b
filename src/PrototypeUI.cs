/*
 * In-level HUD: Awake finds the player, the first CharacterSimple that is neither rival racer nor
 * ghost, and the collectible manager; Update eases and tints the health bar, writes collectible
 * counts and the level time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Class for displaying specific UI and handing pause menu and 
// some other UI logic
public class PrototypeUI : MonoBehaviour
{
	// Player UI
	private CharacterSimple player;
	private CollectibleManager collectibles;

	public Image health;
	public Gradient healthColors;
	public Text collectibleText, partialCollectibleText, timeText;

	public Text racePositionText, countdownText, raceFinishText, raceRestartText;


	public void SetGrappleAim(bool camAim)
	{
		InputManager.camForwardGrapple = camAim;
	}

	// TESTING: For debugging purposes
	public void SetCursorLock(bool locked)
	{
		// As long as the game isn't paused
		if (!LevelStateManager.paused) {
			Cursor.lockState = (locked) ? CursorLockMode.Locked : CursorLockMode.None;
			Cursor.visible = !locked;
		}
	}

	void Awake()
	{
		player = FindObjectsOfType<CharacterSimple>().Where(cs => !cs.isRivalRacer && !cs.isGhost).FirstOrDefault();
		collectibles = FindObjectOfType<CollectibleManager>();
	}

	void Update()
	{
		if (player != null)
		{
			// Factor 20 * deltaTime closes about a third of the gap per frame at 60 fps; Lerp
			// clamps it at 1.
			health.fillAmount = Mathf.Lerp(health.fillAmount, player.normalizedHealth, 20 * Time.deltaTime);
			// Subtracting 0.2 alpha leaves the bar translucent, an opaque gradient colour ends at
			// 0.8.
			health.color = healthColors.Evaluate(health.fillAmount) - new Color(0, 0, 0, 0.2f);
		}

		if (collectibles != null)
		{
			collectibleText.text = collectibles.GetCollectCount().ToString();
			partialCollectibleText.text = collectibles.GetPartialCollectCount().ToString()
				+ " / " + collectibles.partialCollectMax.ToString();
		}
		
		// For example 75.5 seconds shows as 01:15.50.
		timeText.text = F.TimeFormat(LevelTimer.LevelTime);
	}
}
